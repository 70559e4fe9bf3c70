/*
 * Updates, installs and checks one app given by a SaSAppE value, and downloads the main
 * application's update into a separate directory. The instance methods follow the same steps as
 * ModulUpdateService, but they take their directories and file lists from SaSAppService and send
 * the enum value cast to int with every API call. DownloadMainAppUpdate is static and fixed to
 * SaSAppE.Schule_als_Staat. It raises no events and extracts into
 * Data.Data.GetSasUpdateDirectoryPath. After that it records in MainAppUpdateStatus the client
 * files not on the server and that the download is done, and
 * MainAppUpdateStatus.IsMainAppUpdateDownloaded later reads this state.
 */
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Services;
using static Schule_als_Staat.Core.Update.UpdateService;

namespace Schule_als_Staat.Core.Update;

public class SaSAppUpdateService
{
    /// <summary>
    /// Selects the app: it picks the local directory, the temp zip name and the file list in
    /// SaSAppService, and its int value is sent to the API.
    /// </summary>
    private readonly SaSAppE _appE;

    public SaSAppUpdateService(SaSAppE appE)
    {
        _appE = appE;
    }

    /// <summary>
    /// Wird aufgerufen, wenn sich der Status des Downloads / Updatens / Installierens ändert.
    /// </summary>
    public event EventHandler<UpdateStatusE>? OnUpdateStatusChanged;

    /// <summary>
    /// Wird aufgerufen, wenn sich der Fortschritt des Downloads / Updatens / Installierens ändert.
    /// </summary>
    public event EventHandler<OnDownloadProgressChangedEventArgs>? OnDownloadProgressChanged;

    /// <summary>
    /// Updatet diese App.
    /// </summary>
    public async Task UpdateAppAsync()
    {
        // The directory is created if it is missing, before the local file list is read from it.
        var updateFilesDirPath = SaSAppService.GetLocalAppDirectoryPath(_appE);
        if (!Directory.Exists(updateFilesDirPath))
        {
            Directory.CreateDirectory(updateFilesDirPath);
        }

        var downloadedTempZipFileName = SaSAppService.GetTempZipFileName(_appE);

        var allRelativeClientFilePathList = SaSAppService.GetAllLocalRelativeAppFilePaths(_appE);

        // URL zur Update-API
        var streamUpdateFilesApiUrl = "http://api.updates.example:5000/api/Update/StreamAppUpdateDateienAsync" + $"?app={(int)_appE}";

        // Each lambda captures _appE, so the shared UpdateService can call the app endpoints
        // without knowing which app it handles. Only the instruction lambda is called here;
        // UpdateService receives the other two and calls them.
        var getUpdateInstructionDtoFunc = async (IEnumerable<string> clientFilePaths) =>
            await SasApiClientProvider.Client.GetAppUpdateInstructionDtoAsync((int)_appE, clientFilePaths);

        var getPrepareUpdateStreamRequestDtoFunc = async (PrepareUpdateStreamRequestDto prepareUpdateStreamRequestDto) =>
            await SasApiClientProvider.Client.GetAppUpdateStreamRequestDtoAsync((int)_appE, prepareUpdateStreamRequestDto);

        var getExpectedLengthInBytesFunc = async (UpdateStreamRequestDto updateStreamRequestDto) =>
            await SasApiClientProvider.Client.GetTotalZipSizeForAppUpdateAsync((int)_appE, updateStreamRequestDto);

        // Dateien eintragen und aktualisieren als Vorbereitung für Update
        await UpdateService.UpdateDateienInDirectoryAsync(
            apiUrl: streamUpdateFilesApiUrl,
            destinationDirectoryPath: updateFilesDirPath,
            tempZipFileName: downloadedTempZipFileName,
            updateInstructionDto: await getUpdateInstructionDtoFunc(allRelativeClientFilePathList),
            getPrepareUpdateStreamRequestDtoFunc: getPrepareUpdateStreamRequestDtoFunc,
            getExpectedLengthInBytesFunc: getExpectedLengthInBytesFunc,
            onUpdateStatusChanged: OnUpdateStatusChanged,
            onDownloadProgressChanged: OnDownloadProgressChanged,
            zipExtractionDirectoryPath: null,
            useOnlyRelativeClientFilePathsNotOnServer: true);
    }

    /// <summary>
    /// Installiert die App anhand der Api.
    /// </summary>
    public async Task InstallAppAsync(string? customDestinationDirectoryPath = null)
    {
        var destinationDirectoryPath = string.Empty;

        // A null argument selects the app's default directory, and any non-null path is used as
        // given. Unlike InstallModuleAsync, this method neither deletes nor creates the
        // destination directory.
        if (customDestinationDirectoryPath == null)
            destinationDirectoryPath = SaSAppService.GetLocalAppDirectoryPath(_appE);
        else
            destinationDirectoryPath = customDestinationDirectoryPath;

        var apiUrl = "http://api.updates.example:5000/api/Update/DownloadAppAsync" + $"?app={(int)_appE}";

        // The full download size is fetched before the download so that UpdateService can report
        // progress against it.
        var expectedLengthInBytes = await SasApiClientProvider.Client.GetTotalZipSizeForAppDownloadAsync((int)_appE);

        // Download und installieren
        await UpdateService.InstallDateienAsync(
            apiUrl: apiUrl,
            destinationDirectoryPath: destinationDirectoryPath,
            tempZipFileName: SaSAppService.GetTempZipFileName(_appE),
            expectedLengthInBytes: expectedLengthInBytes,
            onUpdateStatusChanged: OnUpdateStatusChanged,
            onDownloadProgressChanged: OnDownloadProgressChanged);
    }

    /// <summary>
    /// Prüft ob ein Update für die App verfügbar ist.
    /// </summary>
    public async Task<bool> IsAppUpdateAvailableAsync()
    {
        var filesDirPath = SaSAppService.GetLocalAppDirectoryPath(_appE);

        // A missing app directory is treated as a missing app, so an update is reported without
        // asking the server.
        if (!Directory.Exists(filesDirPath))
            return true;

        var allRelativeClientFilePathList = SaSAppService.GetAllLocalRelativeAppFilePaths(_appE);
        // Called without a class prefix because of the using static for UpdateService. It pairs
        // each relative path with the hash of its local file.
        var relativeFilePathWithFileHashDtos = await GetDateiHashesVonRelativenNormalisiertenDateiPfadenAsync(filesDirPath, allRelativeClientFilePathList);

        return await SasApiClientProvider.Client.IsAppUpdateAvailableAsync((int)_appE, relativeFilePathWithFileHashDtos);
    }

    /// <summary>
    /// Downloaded das Sasupdate der Hauptanwendung.
    /// </summary>
    public static async Task DownloadMainAppUpdate()
    {
        // The file list comes from the installed main app directory, while
        // zipExtractionDirectoryPath points the downloaded files to the separate update directory.
        var updateFilesDirPath = SaSAppService.GetLocalAppDirectoryPath(SaSAppE.Schule_als_Staat);
        if (!Directory.Exists(updateFilesDirPath))
        {
            Directory.CreateDirectory(updateFilesDirPath);
        }

        var downloadedTempZipFileName = SaSAppService.GetTempZipFileName(SaSAppE.Schule_als_Staat);

        var allRelativeClientFilePathList = SaSAppService.GetAllLocalRelativeAppFilePaths(SaSAppE.Schule_als_Staat);

        var zipExtractionDirectoryPath = Data.Data.GetSasUpdateDirectoryPath();

        // URL zur Update-API
        var streamUpdateFilesApiUrl = "http://api.updates.example:5000/api/Update/StreamAppUpdateDateienAsync" + $"?app={(int)SaSAppE.Schule_als_Staat}";

        var getPrepareUpdateStreamRequestDtoFunc = async (PrepareUpdateStreamRequestDto prepareUpdateStreamRequestDto) =>
            await SasApiClientProvider.Client.GetAppUpdateStreamRequestDtoAsync((int)SaSAppE.Schule_als_Staat, prepareUpdateStreamRequestDto);

        var getExpectedLengthInBytesFunc = async (UpdateStreamRequestDto updateStreamRequestDto) =>
            await SasApiClientProvider.Client.GetTotalZipSizeForAppUpdateAsync((int)SaSAppE.Schule_als_Staat, updateStreamRequestDto);

        // The instruction DTO is kept in a variable, unlike in UpdateAppAsync, because its
        // RelativeClientFilePathsNotOnServer is saved after the update. If the update call throws,
        // neither status write runs, and IsMainAppUpdateDownloaded keeps its previous value.
        var updateInstructionDto = await SasApiClientProvider.Client.GetAppUpdateInstructionDtoAsync((int)SaSAppE.Schule_als_Staat, allRelativeClientFilePathList);

        // Dateien eintragen und aktualisieren als Vorbereitung für Update
        await UpdateService.UpdateDateienInDirectoryAsync(
            apiUrl: streamUpdateFilesApiUrl,
            destinationDirectoryPath: updateFilesDirPath,
            tempZipFileName: downloadedTempZipFileName,
            updateInstructionDto: updateInstructionDto,
            getPrepareUpdateStreamRequestDtoFunc: getPrepareUpdateStreamRequestDtoFunc,
            getExpectedLengthInBytesFunc: getExpectedLengthInBytesFunc,
            onUpdateStatusChanged: null,
            onDownloadProgressChanged: null,
            zipExtractionDirectoryPath: zipExtractionDirectoryPath,
            useOnlyRelativeClientFilePathsNotOnServer: false);

        // Dateien zum löschen hinzufügen
        await MainAppUpdateStatus.SetMainAppUpdateFilesThatCanBeDeletedList(updateInstructionDto.RelativeClientFilePathsNotOnServer.ToList());

        // status speichern
        await MainAppUpdateStatus.SetMainAppUpdateDownloadedStatus(true);
    }
}
