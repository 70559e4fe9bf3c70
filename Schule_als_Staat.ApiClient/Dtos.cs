namespace Schule_als_Staat.ApiClient;

public class SchuleForBasicListDto
{
    public int Id { get; set; }

    public string Name { get; set; } = "";
}

public class RelativeFilePathWithFileHashDto
{
    public string RelativeFilePath { get; set; } = "";

    public string FileHash { get; set; } = "";
}

/// <summary>
/// The server's answer to the client's file list: which of its files the server also has, which
/// it no longer has, and which the client lacks.
/// </summary>
public class UpdateInstructionDto
{
    public List<string> RelativeClientFilePathsOnServer { get; set; } = [];

    public List<string> RelativeClientFilePathsNotOnServer { get; set; } = [];

    public List<string> RelativeServerFilePathsNotOnClient { get; set; } = [];
}

public class PrepareUpdateStreamRequestDto
{
    public List<RelativeFilePathWithFileHashDto> RelativeFilePathWithFileHashDtos { get; set; } = [];

    public List<string> RelativeServerFilePathsNotOnClient { get; set; } = [];
}

/// <summary>
/// The files that the update stream sends.
/// </summary>
public class UpdateStreamRequestDto
{
    public List<string> RelativeFilePaths { get; set; } = [];
}
