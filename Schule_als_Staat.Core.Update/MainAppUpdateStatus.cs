/*
 * Stores the main application's update state as an indented JSON file at the path from
 * Data.Data.GetSasUpdateStatusFilePath: whether an update is downloaded and which relative file
 * paths may be deleted. Each public setter reads the current file, or starts from a new object if
 * there is none, changes one property and writes the whole object back, so the other property
 * keeps its stored value.
 */
using Schule_als_Staat.Core.Data;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Schule_als_Staat.Core.Update;

public class MainAppUpdateStatus
{
    /// <summary>
    /// JsonInclude lets System.Text.Json set this property through its private setter when reading
    /// the file back.
    /// </summary>
    [JsonInclude]
    public bool IsDownloaded { get; private set; } = false;

    /// <summary>
    /// Has no initializer, so it stays null until a list is set and saved.
    /// </summary>
    [JsonInclude]
    public List<string> RelativeFilePathsOfFilesThatCanBeDeletedList { get; private set; }

    public static async Task<bool> IsMainAppUpdateDownloaded()
    {
        var appUpdateStatus = await GetObjectFromJson();
        // A missing status file counts as no downloaded update.
        if (appUpdateStatus == null)
            return false;
        return appUpdateStatus.IsDownloaded;
    }

    public static async Task SetMainAppUpdateFilesThatCanBeDeletedList(List<string> deletableFilesRelativeFilePaths)
    {
        // On the first call the new object has IsDownloaded false, and that value is saved
        // together with the list.
        var appUpdateStatus = await GetObjectFromJson() ?? new();
        appUpdateStatus.RelativeFilePathsOfFilesThatCanBeDeletedList = deletableFilesRelativeFilePaths;
        await SaveObjectAsJson(appUpdateStatus);
    }

    public static async Task SetMainAppUpdateDownloadedStatus(bool isDownloaded)
    {
        var appUpdateStatus = await GetObjectFromJson() ?? new();

        appUpdateStatus.IsDownloaded = isDownloaded;

        await SaveObjectAsJson(appUpdateStatus);
    }

    private static async Task SaveObjectAsJson(MainAppUpdateStatus appUpdateStatus)
    {
        var filePath = Data.Data.GetSasUpdateStatusFilePath();
        var updateStatusJson = JsonSerializer.Serialize(appUpdateStatus, new JsonSerializerOptions { WriteIndented = true });
        // Replaces the previous file content completely.
        await File.WriteAllTextAsync(filePath, updateStatusJson);
    }

    public static async Task<MainAppUpdateStatus?> GetObjectFromJson()
    {
        var filePath = Data.Data.GetSasUpdateStatusFilePath();
        if (!File.Exists(filePath))
            return null;
        var updateStatusJson = await File.ReadAllTextAsync(filePath);
        // A file that holds the JSON literal null also returns null here.
        return JsonSerializer.Deserialize<MainAppUpdateStatus>(updateStatusJson);
    }
}
