/*
 * Wraps the server's HTTP endpoints in typed async calls: each public method builds a relative URL
 * with its ids in the query string and hands it to SendAsync. SendAsync sends any body as JSON,
 * turns a non-success status into an ApiException and reads the JSON answer as the requested type.
 * SasApiClientProvider holds one shared instance. The update calls feed one another: file hashes
 * decide whether an update exists, and the client's paths yield an UpdateInstructionDto. That
 * DTO's lists shape the PrepareUpdateStreamRequestDto, and the resulting UpdateStreamRequestDto
 * gives both the file list and the zip size to expect.
 */
using System.Net.Http.Json;
using Schule_als_Staat.Core.Data;

namespace Schule_als_Staat.ApiClient;

/// <summary>
/// Gives the one client of the server at <see cref="Konstanten.ProductionServerBaseAdress"/>.
/// </summary>
public static class SasApiClientProvider
{
    /// <summary>
    /// Created once, when the class is first used. The relative paths below have no leading slash,
    /// so they keep the base address's path only if that address ends with '/'.
    /// </summary>
    public static SasApiClient Client { get; } = new(new HttpClient { BaseAddress = new Uri(Konstanten.ProductionServerBaseAdress) });
}

/// <summary>
/// Thrown when the server does not answer with success; Response is the body that it sent.
/// </summary>
public class ApiException(string message, string response) : Exception(message)
{
    public string Response { get; } = response;

    /// <summary>
    /// On success the body is left unread, so the caller can still deserialize it; only a failing
    /// response has its content read, as text.
    /// </summary>
    public static async Task ThrowIfNotSuccessAsync(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            // The status is cast to its number, so a not-found answer reads as 404.
            throw new ApiException($"Der Server antwortete mit dem Status {(int)response.StatusCode}",
                await response.Content.ReadAsStringAsync());
        }
    }
}

public class SasApiClient(HttpClient httpClient)
{
    public Task<List<SchuleForBasicListDto>> GetAllSchulenForBasicListDtoListAsync() =>
        SendAsync<List<SchuleForBasicListDto>>(HttpMethod.Get, "api/Schule/GetAllSchulenForBasicListDtoList");

    /// <summary>
    /// The password travels as a JSON string in the body and the school id in the query.
    /// </summary>
    public Task<bool> DoesSchulePasswordMatchAsync(int schulId, string passwort) =>
        SendAsync<bool>(HttpMethod.Post, $"api/Schule/DoesSchulePasswordMatch?schulId={schulId}", passwort);

    public Task<bool> IsAppUpdateAvailableAsync(int app, IEnumerable<RelativeFilePathWithFileHashDto> relativeFilePathWithFileHashDtos) =>
        SendAsync<bool>(HttpMethod.Post, $"api/Update/IsAppUpdateAvailable?app={app}", relativeFilePathWithFileHashDtos);

    public Task<UpdateInstructionDto> GetAppUpdateInstructionDtoAsync(int app, IEnumerable<string> relativeClientFilePaths) =>
        SendAsync<UpdateInstructionDto>(HttpMethod.Post, $"api/Update/GetAppUpdateInstructionDto?app={app}", relativeClientFilePaths);

    public Task<UpdateStreamRequestDto> GetAppUpdateStreamRequestDtoAsync(int app, PrepareUpdateStreamRequestDto prepareUpdateStreamRequestDto) =>
        SendAsync<UpdateStreamRequestDto>(HttpMethod.Post, $"api/Update/GetAppUpdateStreamRequestDto?app={app}", prepareUpdateStreamRequestDto);

    public Task<long> GetTotalZipSizeForAppUpdateAsync(int app, UpdateStreamRequestDto updateStreamRequestDto) =>
        SendAsync<long>(HttpMethod.Post, $"api/Update/GetTotalZipSizeForAppUpdate?app={app}", updateStreamRequestDto);

    public Task<long> GetTotalZipSizeForAppDownloadAsync(int app) =>
        SendAsync<long>(HttpMethod.Get, $"api/Update/GetTotalZipSizeForAppDownload?app={app}");

    public Task<bool> IsModulUpdateAvailableAsync(int schulId, IEnumerable<RelativeFilePathWithFileHashDto> relativeFilePathWithFileHashDtos) =>
        SendAsync<bool>(HttpMethod.Post, $"api/Update/IsModulUpdateAvailable?schulId={schulId}", relativeFilePathWithFileHashDtos);

    public Task<UpdateInstructionDto> GetModulUpdateInstructionDtoAsync(int schulId, IEnumerable<string> relativeClientFilePaths) =>
        SendAsync<UpdateInstructionDto>(HttpMethod.Post, $"api/Update/GetModulUpdateInstructionDto?schulId={schulId}", relativeClientFilePaths);

    /// <summary>
    /// Unlike its app counterpart, this URL carries no id, so the DTO's paths alone name the files.
    /// </summary>
    public Task<UpdateStreamRequestDto> GetModulUpdateStreamRequestDtoAsync(PrepareUpdateStreamRequestDto prepareUpdateStreamRequestDto) =>
        SendAsync<UpdateStreamRequestDto>(HttpMethod.Post, "api/Update/GetModulUpdateStreamRequestDto", prepareUpdateStreamRequestDto);

    public Task<long> GetTotalZipSizeForModuleUpdateAsync(UpdateStreamRequestDto updateStreamRequestDto) =>
        SendAsync<long>(HttpMethod.Post, "api/Update/GetTotalZipSizeForModuleUpdate", updateStreamRequestDto);

    public Task<long> GetTotalZipSizeForModuleDownloadAsync(int schulId) =>
        SendAsync<long>(HttpMethod.Get, $"api/Update/GetTotalZipSizeForModuleDownload?schulId={schulId}");

    private async Task<T> SendAsync<T>(HttpMethod method, string url, object? body = null)
    {
        // The GET calls pass no body, which leaves Content null; the POST calls send their body as
        // JSON.
        using var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        using var response = await httpClient.SendAsync(request);
        await ApiException.ThrowIfNotSuccessAsync(response);
        // Deserializes the body with ReadFromJsonAsync, so a bare true or 12345 becomes the bool
        // or long result.
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }
}
