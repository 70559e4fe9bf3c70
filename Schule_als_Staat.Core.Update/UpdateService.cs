/*
 * Installs and updates folders of files from zips that the server sends. Both entry points end in
 * DownloadAndExtractZipAsync, which streams the response into a temporary file while raising
 * progress, then extracts it with overwrite and deletes it. InstallDateienAsync fetches
 * everything. UpdateDateienInDirectoryAsync first hashes the local files that the server also has,
 * then lets the caller's callbacks ask which files to send and how large their zip will be. Status
 * events follow the order downloading, installing, finished, and all events are raised with a null
 * sender.
 */
using System.IO.Compression;
using System.Net.Http.Json;
using System.Security.Cryptography;
using Schule_als_Staat.ApiClient;

namespace Schule_als_Staat.Core.Update;

/// <summary>
/// Lädt Dateien herunter und installiert oder aktualisiert sie; von den Apps und den Modulen
/// gemeinsam genutzt.
/// </summary>
public static class UpdateService
{
    /// <summary>
    /// This client has no base address, so every apiUrl passed in must be absolute.
    /// </summary>
    private static readonly HttpClient s_httpClient = new();

    public enum UpdateStatusE
    {
        STATUS_DOWNLOADING,
        STATUS_INSTALLING,
        STATUS_INSTALLATION_FINISHED
    }

    /// <summary>
    /// Any value outside the three members, such as a cast integer, throws.
    /// </summary>
    public static string GetUpdateStatusString(UpdateStatusE updateStatus)
    {
        return updateStatus switch
        {
            UpdateStatusE.STATUS_DOWNLOADING => "Wird heruntergeladen",
            UpdateStatusE.STATUS_INSTALLING => "Wird installiert",
            UpdateStatusE.STATUS_INSTALLATION_FINISHED => "Installation abgeschlossen",
            _ => throw new NotImplementedException()
        };
    }

    public class OnDownloadProgressChangedEventArgs(long bytesDownloaded, long totalBytes) : EventArgs
    {
        /// <summary>
        /// Ein Anteil, bei dem 1 fertig bedeutet; 0, solange die Gesamtgröße unbekannt ist.
        /// </summary>
        public double GetPercentage() => totalBytes == 0 ? 0 : (double)bytesDownloaded / totalBytes;

        public double GetMbDownloaded() => ToMb(bytesDownloaded);

        public double GetMbTotal() => ToMb(totalBytes);

        /// <summary>
        /// Converts bytes to mebibytes rounded to two places: 1 572 864 bytes gives 1.5.
        /// </summary>
        private static double ToMb(long bytes) => Math.Round(bytes / 1024d / 1024d, 2);
    }

    /// <summary>
    /// Gibt den SHA-256-Hash jeder Datei, ihren relativen Pfad mit '/' normalisiert.
    /// </summary>
    public static async Task<List<RelativeFilePathWithFileHashDto>> GetDateiHashesVonRelativenNormalisiertenDateiPfadenAsync(
        string directoryPath, IEnumerable<string> relativeFilePaths)
    {
        List<RelativeFilePathWithFileHashDto> relativeFilePathWithFileHashDtos = [];
        // The output keeps the input order. A missing file throws from File.OpenRead and ends the
        // whole call.
        foreach (var relativeFilePath in relativeFilePaths)
        {
            await using var stream = File.OpenRead(Path.Combine(directoryPath, relativeFilePath));
            // Only the reported path is normalised, so 'Modul\a.dll' is sent as 'Modul/a.dll'
            // while the file is still opened as given. The hash is SHA-256 as 64 uppercase hex
            // characters.
            relativeFilePathWithFileHashDtos.Add(new RelativeFilePathWithFileHashDto
            {
                RelativeFilePath = relativeFilePath.Replace('\\', '/'),
                FileHash = Convert.ToHexString(await SHA256.HashDataAsync(stream))
            });
        }
        return relativeFilePathWithFileHashDtos;
    }

    /// <summary>
    /// Lädt das Zip von apiUrl herunter und entpackt es in den Zielordner.
    /// </summary>
    public static async Task InstallDateienAsync(string apiUrl, string destinationDirectoryPath, string tempZipFileName,
        long expectedLengthInBytes, EventHandler<UpdateStatusE>? onUpdateStatusChanged,
        EventHandler<OnDownloadProgressChangedEventArgs>? onDownloadProgressChanged)
    {
        // The request object is disposed inside DownloadAndExtractZipAsync.
        await DownloadAndExtractZipAsync(new HttpRequestMessage(HttpMethod.Get, apiUrl), destinationDirectoryPath,
            tempZipFileName, expectedLengthInBytes, onUpdateStatusChanged, onDownloadProgressChanged);
        // Raised only after extraction has succeeded; an exception propagates without it.
        onUpdateStatusChanged?.Invoke(null, UpdateStatusE.STATUS_INSTALLATION_FINISHED);
    }

    /// <summary>
    /// Holt die geänderten und fehlenden Dateien und entpackt sie nach zipExtractionDirectoryPath, sonst in
    /// den Zielordner. Mit useOnlyRelativeClientFilePathsNotOnServer werden die Dateien gelöscht, die der
    /// Server nicht mehr hat; sonst bleiben sie, und der Aufrufer merkt sie sich.
    /// </summary>
    public static async Task UpdateDateienInDirectoryAsync(string apiUrl, string destinationDirectoryPath,
        string tempZipFileName, UpdateInstructionDto updateInstructionDto,
        Func<PrepareUpdateStreamRequestDto, Task<UpdateStreamRequestDto>> getPrepareUpdateStreamRequestDtoFunc,
        Func<UpdateStreamRequestDto, Task<long>> getExpectedLengthInBytesFunc,
        EventHandler<UpdateStatusE>? onUpdateStatusChanged,
        EventHandler<OnDownloadProgressChangedEventArgs>? onDownloadProgressChanged,
        string? zipExtractionDirectoryPath, bool useOnlyRelativeClientFilePathsNotOnServer)
    {
        // Only the files both sides have are hashed, read from destinationDirectoryPath even when
        // extraction goes elsewhere. The files the client lacks are passed on by path alone.
        var updateStreamRequestDto = await getPrepareUpdateStreamRequestDtoFunc(new PrepareUpdateStreamRequestDto
        {
            RelativeFilePathWithFileHashDtos = await GetDateiHashesVonRelativenNormalisiertenDateiPfadenAsync(
                destinationDirectoryPath, updateInstructionDto.RelativeClientFilePathsOnServer),
            RelativeServerFilePathsNotOnClient = updateInstructionDto.RelativeServerFilePathsNotOnClient
        });

        // An empty list skips both the size query and the download, so only the finished status is
        // raised.
        if (updateStreamRequestDto.RelativeFilePaths.Count > 0)
        {
            // The size is awaited while the arguments are built, so it is known before the
            // downloading status fires. The POST body is the list that the server itself returned.
            await DownloadAndExtractZipAsync(
                new HttpRequestMessage(HttpMethod.Post, apiUrl) { Content = JsonContent.Create(updateStreamRequestDto) },
                zipExtractionDirectoryPath ?? destinationDirectoryPath, tempZipFileName,
                await getExpectedLengthInBytesFunc(updateStreamRequestDto), onUpdateStatusChanged, onDownloadProgressChanged);
        }

        // Deletion runs after any extraction, and also when nothing was downloaded.
        if (useOnlyRelativeClientFilePathsNotOnServer)
        {
            foreach (var relativeFilePath in updateInstructionDto.RelativeClientFilePathsNotOnServer)
            {
                // File.Delete does not throw for an absent file but does throw for a missing
                // folder. Folders that become empty stay.
                File.Delete(Path.Combine(destinationDirectoryPath, relativeFilePath));
            }
        }

        onUpdateStatusChanged?.Invoke(null, UpdateStatusE.STATUS_INSTALLATION_FINISHED);
    }

    private static async Task DownloadAndExtractZipAsync(HttpRequestMessage request, string extractionDirectoryPath,
        string tempZipFileName, long expectedLengthInBytes, EventHandler<UpdateStatusE>? onUpdateStatusChanged,
        EventHandler<OnDownloadProgressChangedEventArgs>? onDownloadProgressChanged)
    {
        onUpdateStatusChanged?.Invoke(null, UpdateStatusE.STATUS_DOWNLOADING);
        // The temp file has a fixed name, and File.Create overwrites an existing file, so two
        // calls sharing a name must not run at once.
        var tempZipFilePath = Path.Combine(Path.GetTempPath(), tempZipFileName);
        // The request is disposed together with the response. ResponseHeadersRead returns once the
        // headers arrive, so the body is streamed rather than buffered and progress can be
        // reported.
        using (request)
        using (var response = await s_httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead))
        {
            // A failing status throws before the temp file is created.
            await ApiException.ThrowIfNotSuccessAsync(response);
            await using var downloadStream = await response.Content.ReadAsStreamAsync();
            await using var zipFileStream = File.Create(tempZipFilePath);
            var buffer = new byte[81920];
            long bytesDownloaded = 0;
            int bytesRead;
            // ReadAsync returning 0 marks the end of the body.
            while ((bytesRead = await downloadStream.ReadAsync(buffer)) > 0)
            {
                await zipFileStream.WriteAsync(buffer.AsMemory(0, bytesRead));
                bytesDownloaded += bytesRead;
                // Reports the running total after each chunk. Three 81 920-byte chunks with an
                // expected 245 760 give 1/3, 2/3 and 1; with an expected 0 the percentage stays 0.
                onDownloadProgressChanged?.Invoke(null, new OnDownloadProgressChangedEventArgs(bytesDownloaded, expectedLengthInBytes));
            }
        }

        // The using block has closed the file stream by now, so ZipFile can open the file.
        onUpdateStatusChanged?.Invoke(null, UpdateStatusE.STATUS_INSTALLING);
        Directory.CreateDirectory(extractionDirectoryPath);
        // Entries replace files of the same name; other files in the folder are left alone.
        ZipFile.ExtractToDirectory(tempZipFilePath, extractionDirectoryPath, overwriteFiles: true);
        // Reached only when extraction succeeded; after an exception the temp zip remains.
        File.Delete(tempZipFilePath);
    }
}
