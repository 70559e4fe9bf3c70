using System.Net;
using Xunit;

// The tests share the files under Data's paths, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Schule_als_Staat.Tests;

/// <summary>
/// Starts the server stand-in once on loopback and points HttpClient.DefaultProxy at it, as the
/// README's http_proxy does for the program.
/// </summary>
public static class TestServer
{
    private static readonly Lazy<Task> s_start = new(async () =>
    {
        var app = SasServer.Build(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await app.StartAsync();
        HttpClient.DefaultProxy = new WebProxy(app.Urls.First());
    });

    public static Task StartAsync() => s_start.Value;
}
