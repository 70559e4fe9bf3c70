// Stand-in for the suite's server, which cannot be had: it answers the ApiClient's calls and the
// update URLs that the code names, computed from its own data folder (data/). Not the real server.
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using Schule_als_Staat.ApiClient;
using Schule_als_Staat.Core.Services;

SasServer.Build(args).Run();

public record Schule(int Id, string Name, string PasswortHash, List<int> Module);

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

        return app;
    }

    private static List<Schule> LadeSchulen() =>
        JsonSerializer.Deserialize<List<Schule>>(File.ReadAllText(Path.Combine(s_datenPfad, "schulen.json")), JsonSerializerOptions.Web)!;

    private static Schule GetSchule(int schulId) =>
        LadeSchulen().FirstOrDefault(schule => schule.Id == schulId) ?? throw new KeyNotFoundException($"Es gibt keine Schule mit der Id {schulId}");
}
