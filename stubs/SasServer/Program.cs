// Stand-in for the suite's server, which cannot be had: it answers the ApiClient's calls and the
// update URLs that the code names, computed from its own data folder (data/). Not the real server.
using System.IO.Compression;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Services;
using Schule_als_Staat.Core.Update;

SasServer.Build(args).Run();

public record Schule(int Id, string Name, string PasswortHash, List<int> Module);

/// <summary>
/// Files of an app or of modules: paths relative to Ordner, normalised to '/'.
/// </summary>
public record Dateien(string Ordner, List<string> RelativePfade);

public static class SasServer
{
    private static readonly string s_datenPfad = Path.Combine(AppContext.BaseDirectory, "data");

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();

        // Errors come as {"message": "..."}, which ApiExceptionErrorMessageDeserializer reads.
        app.Use(async (context, next) =>
        {
            try { await next(); }
            catch (KeyNotFoundException ex)
            {
                context.Response.StatusCode = StatusCodes.Status404NotFound;
                await context.Response.WriteAsJsonAsync(new { message = ex.Message });
            }
        });

        app.MapGet("/api/Schule/GetAllSchulenForBasicListDtoList", () =>
            LadeSchulen().Select(schule => new SchuleForBasicListDto { Id = schule.Id, Name = schule.Name }));
        app.MapPost("/api/Schule/DoesSchulePasswordMatch", (int schulId, [FromBody] string passwort) =>
            PasswordService.VerifyPassword(passwort, GetSchule(schulId).PasswortHash));

        app.MapPost("/api/Update/IsAppUpdateAvailable", (int app, List<RelativeFilePathWithFileHashDto> dtos) =>
            IsUpdateAvailableAsync(GetAppDateien(app), dtos));
        app.MapPost("/api/Update/GetAppUpdateInstructionDto", (int app, [FromBody] List<string> pfade) =>
            GetUpdateInstructionDto(GetAppDateien(app), pfade));
        app.MapPost("/api/Update/GetAppUpdateStreamRequestDto", (int app, PrepareUpdateStreamRequestDto dto) =>
            GetUpdateStreamRequestDtoAsync(GetAppDateien(app), dto));
        app.MapPost("/api/Update/GetTotalZipSizeForAppUpdate", (int app, UpdateStreamRequestDto dto) =>
            Zip(GetAppDateien(app), dto.RelativeFilePaths).LongLength);
        app.MapGet("/api/Update/GetTotalZipSizeForAppDownload", (int app) => Zip(GetAppDateien(app)).LongLength);

        app.MapPost("/api/Update/IsModulUpdateAvailable", (int schulId, List<RelativeFilePathWithFileHashDto> dtos) =>
            IsUpdateAvailableAsync(GetModulDateien(schulId), dtos));
        app.MapPost("/api/Update/GetModulUpdateInstructionDto", (int schulId, [FromBody] List<string> pfade) =>
            GetUpdateInstructionDto(GetModulDateien(schulId), pfade));
        // These two calls name no school: the module-qualified paths are looked up among all modules.
        app.MapPost("/api/Update/GetModulUpdateStreamRequestDto", (PrepareUpdateStreamRequestDto dto) =>
            GetUpdateStreamRequestDtoAsync(GetModulDateien(null), dto));
        app.MapPost("/api/Update/GetTotalZipSizeForModuleUpdate", (UpdateStreamRequestDto dto) =>
            Zip(GetModulDateien(null), dto.RelativeFilePaths).LongLength);
        app.MapGet("/api/Update/GetTotalZipSizeForModuleDownload", (int schulId) => Zip(GetModulDateien(schulId)).LongLength);

        // The update URLs that Core.Update names.
        app.MapGet("/api/Update/DownloadAppAsync", (int app) => Results.File(Zip(GetAppDateien(app)), "application/zip"));
        app.MapPost("/api/Update/StreamAppUpdateDateienAsync", (int app, UpdateStreamRequestDto dto) =>
            Results.File(Zip(GetAppDateien(app), dto.RelativeFilePaths), "application/zip"));
        app.MapGet("/api/Update/DownloadModuleAsync", (int schulId) => Results.File(Zip(GetModulDateien(schulId)), "application/zip"));
        app.MapPost("/api/Update/StreamModulUpdateDateienAsync", (int schulId, UpdateStreamRequestDto dto) =>
            Results.File(Zip(GetModulDateien(schulId), dto.RelativeFilePaths), "application/zip"));

        return app;
    }

    private static Dateien GetAppDateien(int app) => Enum.IsDefined((SaSAppE)app)
        ? LeseDateien(Path.Combine(s_datenPfad, "Apps", ((SaSAppE)app).ToString()), _ => true)
        : throw new KeyNotFoundException($"Es gibt keine App mit der Id {app}");

    /// <summary>
    /// The files of the school's modules, or of all modules where no school is given.
    /// </summary>
    private static Dateien GetModulDateien(int? schulId)
    {
        var modulNamen = schulId == null
            ? ModulService.GetAllModuleNames()
            : GetSchule(schulId.Value).Module.Select(modulId => ModulService.GetModulName(ModulService.GetModulEnumFromIndex(modulId))).ToList();
        return LeseDateien(Path.Combine(s_datenPfad, "Module"), pfad => modulNamen.Contains(pfad.Split('/')[0]));
    }

    private static Dateien LeseDateien(string ordner, Func<string, bool> filter) => new(ordner,
        Directory.GetFiles(ordner, "*", SearchOption.AllDirectories)
            .Select(pfad => Path.GetRelativePath(ordner, pfad).Replace('\\', '/')).Where(filter).Order().ToList());

    private static async Task<HashSet<(string, string)>> GetHashesAsync(Dateien dateien) =>
        (await UpdateService.GetDateiHashesVonRelativenNormalisiertenDateiPfadenAsync(dateien.Ordner, dateien.RelativePfade))
        .Select(dto => (dto.RelativeFilePath, dto.FileHash)).ToHashSet();

    /// <summary>
    /// An update is available unless the client has exactly the server's files with the same content.
    /// </summary>
    private static async Task<bool> IsUpdateAvailableAsync(Dateien dateien, List<RelativeFilePathWithFileHashDto> dtos) =>
        !(await GetHashesAsync(dateien)).SetEquals(dtos.Select(dto => (dto.RelativeFilePath, dto.FileHash)));

    private static UpdateInstructionDto GetUpdateInstructionDto(Dateien dateien, List<string> clientPfade)
    {
        clientPfade = clientPfade.Select(pfad => pfad.Replace('\\', '/')).ToList();
        return new UpdateInstructionDto
        {
            RelativeClientFilePathsOnServer = clientPfade.Intersect(dateien.RelativePfade).ToList(),
            RelativeClientFilePathsNotOnServer = clientPfade.Except(dateien.RelativePfade).ToList(),
            RelativeServerFilePathsNotOnClient = dateien.RelativePfade.Except(clientPfade).ToList()
        };
    }

    /// <summary>
    /// The files to send: those whose hash differs from the client's, and those that the client lacks.
    /// </summary>
    private static async Task<UpdateStreamRequestDto> GetUpdateStreamRequestDtoAsync(Dateien dateien, PrepareUpdateStreamRequestDto dto)
    {
        var serverHashes = await GetHashesAsync(dateien);
        return new UpdateStreamRequestDto
        {
            RelativeFilePaths = dto.RelativeFilePathWithFileHashDtos
                .Where(client => dateien.RelativePfade.Contains(client.RelativeFilePath) && !serverHashes.Contains((client.RelativeFilePath, client.FileHash)))
                .Select(client => client.RelativeFilePath)
                .Concat(dto.RelativeServerFilePathsNotOnClient.Intersect(dateien.RelativePfade)).ToList()
        };
    }

    /// <summary>
    /// Zips the given files (all where none are given); the same files always give the same bytes,
    /// so a zip size equals the bytes that the download then sends.
    /// </summary>
    private static byte[] Zip(Dateien dateien, IEnumerable<string>? relativePfade = null)
    {
        using var memoryStream = new MemoryStream();
        using (var zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create))
        {
            foreach (var pfad in (relativePfade ?? dateien.RelativePfade).Intersect(dateien.RelativePfade))
            {
                zipArchive.CreateEntryFromFile(Path.Combine(dateien.Ordner, pfad), pfad);
            }
        }
        return memoryStream.ToArray();
    }

    private static List<Schule> LadeSchulen() =>
        JsonSerializer.Deserialize<List<Schule>>(File.ReadAllText(Path.Combine(s_datenPfad, "schulen.json")), JsonSerializerOptions.Web)!;

    private static Schule GetSchule(int schulId) =>
        LadeSchulen().FirstOrDefault(schule => schule.Id == schulId) ?? throw new KeyNotFoundException($"Es gibt keine Schule mit der Id {schulId}");
}
