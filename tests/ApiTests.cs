/*
 * Runs the generated API client against the shared test server. The school list must arrive as
 * exactly two (Id, Name) pairs in server order. The password check must answer true or false for
 * an existing school, but throw an ApiException for an unknown Id.
 */
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Services;
using Xunit;

namespace Schule_als_Staat.Tests;

public class ApiTests
{
    [Fact]
    public async Task Schulliste_KommtVomServer()
    {
        await TestServer.StartAsync();

        var schulen = await SasApiClientProvider.Client.GetAllSchulenForBasicListDtoListAsync();

        Assert.Equal([(1, "Gymnasium am Stadtpark"), (2, "Gesamtschule Nord")], schulen.Select(schule => (schule.Id, schule.Name)));
    }

    [Fact]
    public async Task Passwort_WirdVomServerGeprueft()
    {
        await TestServer.StartAsync();

        Assert.True(await SasApiClientProvider.Client.DoesSchulePasswordMatchAsync(1, "Stadtpark2026"));
        Assert.False(await SasApiClientProvider.Client.DoesSchulePasswordMatchAsync(1, "Nord2026"));
        var ex = await Assert.ThrowsAsync<ApiException>(() => SasApiClientProvider.Client.DoesSchulePasswordMatchAsync(9, "Stadtpark2026"));
        // The exception's response body carries the server's German message, which the
        // deserializer pulls out.
        Assert.Equal("Es gibt keine Schule mit der Id 9", ApiExceptionErrorMessageDeserializer.DeserializeErrorMessage(ex.Response));
    }
}
