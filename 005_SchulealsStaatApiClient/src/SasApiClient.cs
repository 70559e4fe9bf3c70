using System.Net.Http.Json;
using Schule_als_Staat.Core.Data;

namespace Schule_als_Staat.ApiClient;

/// <summary>
/// Gives the one client of the server at <see cref="Konstanten.ProductionServerBaseAdress"/>.
/// </summary>
public static class SasApiClientProvider
{
    public static SasApiClient Client { get; } = new(new HttpClient { BaseAddress = new Uri(Konstanten.ProductionServerBaseAdress) });
}

/// <summary>
/// Thrown when the server does not answer with success; Response is the body that it sent.
/// </summary>
public class ApiException(string message, int statusCode, string response) : Exception(message)
{
    public int StatusCode { get; } = statusCode;

    public string Response { get; } = response;
}

public class SasApiClient(HttpClient httpClient)
{
    public Task<List<SchuleForBasicListDto>> GetAllSchulenForBasicListDtoListAsync() =>
        SendAsync<List<SchuleForBasicListDto>>(HttpMethod.Get, "api/Schule/GetAllSchulenForBasicListDtoList");

    public Task<bool> DoesSchulePasswordMatchAsync(int schulId, string passwort) =>
        SendAsync<bool>(HttpMethod.Post, $"api/Schule/DoesSchulePasswordMatch?schulId={schulId}", passwort);

    private async Task<T> SendAsync<T>(HttpMethod method, string url, object? body = null)
    {
        using var request = new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) };
        using var response = await httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException($"Der Server antwortete mit dem Status {(int)response.StatusCode}",
                (int)response.StatusCode, await response.Content.ReadAsStringAsync());
        }
        return (await response.Content.ReadFromJsonAsync<T>())!;
    }
}
