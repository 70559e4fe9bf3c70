/*
 * Checks, updates and fully installs the module files of one school, keyed by the school id passed
 * to the constructor. IsModulUpdateAvailable sends the relative path and hash of each local module
 * file to the API client, which returns whether an update exists. UpdateModuleAsync gets update
 * instructions for the local file list and passes them, together with callbacks for the stream
 * request and the expected size, to UpdateService.UpdateDateienInDirectoryAsync.
 * InstallModuleAsync empties the module directory and downloads the whole module through
 * UpdateService.InstallDateienAsync. Both of these forward this class's two events, so subscribers
 * get status and progress from the shared update code.
 */
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Data;
using Schule_als_Staat.Core.Services;
using static Schule_als_Staat.Core.Update.UpdateService;

namespace Schule_als_Staat.Core.Update;

public class ModulUpdateService
{
    /// <summary>
    /// Is sent with every API call and in the query string of each download URL.
    /// </summary>
    private readonly int _schulId;

    public ModulUpdateService(int schulId)
    {
        _schulId = schulId;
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
    /// Prüft, ob ein Update verfügbar ist.
    /// </summary>
    public async Task<bool> IsModulUpdateAvailable()
    {
        var localModuleDirectoryPath = Data.Data.GetLocalModuleDirectoryPath();
        // The directory is created if it is missing, before the file list and hashes are taken
        // from it.
        if (!Directory.Exists(localModuleDirectoryPath))
        {
            Directory.CreateDirectory(localModuleDirectoryPath);
        }
        var allRelativeModulFilePaths = ModulService.GetAllModulRelativeFilePathsAsync();
        // Pairs each relative module path with the hash of its file under the module directory,
        // and this is what the API call is given.
        var relativeFilePathWithFileHashDtos = await UpdateService.GetDateiHashesVonRelativenNormalisiertenDateiPfadenAsync(localModuleDirectoryPath, allRelativeModulFilePaths);

        return await SasApiClientProvider.Client.IsModulUpdateAvailableAsync(_schulId, relativeFilePathWithFileHashDtos);
    }

    /// <summary>
    /// Updatet das lokale Modul.
    /// </summary>
    public async Task UpdateModuleAsync()
    {
        var localModuleDirectoryPfad = Data.Data.GetLocalModuleDirectoryPath();
        if (!Directory.Exists(localModuleDirectoryPfad))
        {
            Directory.CreateDirectory(localModuleDirectoryPfad);
        }

        var allModuleRelativeFilePaths = ModulService.GetAllModulRelativeFilePathsAsync();

        var tempZipFileName = ModulService.GetModulTempZipFileName();

        // URL zur Update-API
        var streamModuleUpdateFilesApiUrl = "http://api.updates.example:5000/api/Update/StreamModulUpdateDateienAsync" + $"?schulId={_schulId}";

        // Each lambda captures _schulId, so the shared UpdateService can call back into
        // module-specific API endpoints. Only the instruction lambda is called in this method; the
        // other two are passed on for UpdateService to call.
        var getUpdateInstructionDtoFunc = async (IEnumerable<string> clientFilePaths) =>
            await SasApiClientProvider.Client.GetModulUpdateInstructionDtoAsync(_schulId, clientFilePaths);

        var getPrepareUpdateStreamRequestDtoFunc = async (PrepareUpdateStreamRequestDto prepareUpdateStreamRequestDto) =>
            await SasApiClientProvider.Client.GetModulUpdateStreamRequestDtoAsync(prepareUpdateStreamRequestDto);

        var getExpectedLengthInBytesFunc = async (UpdateStreamRequestDto updateStreamRequestDto) =>
            await SasApiClientProvider.Client.GetTotalZipSizeForModuleUpdateAsync(updateStreamRequestDto);

        // The instructions are fetched from the current local file list before this call starts.
        // The arguments match UpdateAppAsync, so modules and apps follow the same update path.
        await UpdateService.UpdateDateienInDirectoryAsync(
            apiUrl: streamModuleUpdateFilesApiUrl,
            destinationDirectoryPath: localModuleDirectoryPfad,
            tempZipFileName: tempZipFileName,
            updateInstructionDto: await getUpdateInstructionDtoFunc(allModuleRelativeFilePaths),
            getPrepareUpdateStreamRequestDtoFunc: getPrepareUpdateStreamRequestDtoFunc,
            getExpectedLengthInBytesFunc: getExpectedLengthInBytesFunc,
            onUpdateStatusChanged: OnUpdateStatusChanged,
            onDownloadProgressChanged: OnDownloadProgressChanged,
            zipExtractionDirectoryPath: null,
            useOnlyRelativeClientFilePathsNotOnServer: true);
    }

    /// <summary>
    /// Installiert das Modul.
    /// </summary>
    public async Task InstallModuleAsync()
    {
        var localModuleDirectoryPfad = Data.Data.GetLocalModuleDirectoryPath();
        // The whole module directory is deleted recursively, so any local module files are lost
        // before the fresh download. It is then created again empty.
        if (Directory.Exists(localModuleDirectoryPfad))
        {
            Directory.Delete(localModuleDirectoryPfad, true);
        }
        Directory.CreateDirectory(localModuleDirectoryPfad);

        var tempZipFileName = ModulService.GetModulTempZipFileName();

        var apiUrl = "http://api.updates.example:5000/api/Update/DownloadModuleAsync" + $"?schulId={_schulId}";

        // For a full install the size is a single number per school. On the update path it is
        // asked for through a callback that takes the stream request.
        var expectedLengthInBytes = await SasApiClientProvider.Client.GetTotalZipSizeForModuleDownloadAsync(_schulId);

        await UpdateService.InstallDateienAsync(
            apiUrl: apiUrl,
            destinationDirectoryPath: localModuleDirectoryPfad,
            tempZipFileName: tempZipFileName,
            expectedLengthInBytes: expectedLengthInBytes,
            onUpdateStatusChanged: OnUpdateStatusChanged,
            onDownloadProgressChanged: OnDownloadProgressChanged);
    }
}
