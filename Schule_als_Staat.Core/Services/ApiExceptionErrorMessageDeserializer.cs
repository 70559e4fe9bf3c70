/*
 * Extracts a readable error text from an API error response body, falling back to a fixed German
 * message when none is found.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace Schule_als_Staat.Core.Services;

public static class ApiExceptionErrorMessageDeserializer
{
    public static string DeserializeErrorMessage(string apiExceptionResponse)
    {
        string? fehlermeldung = null;

        // A brace marks a JSON body, so {"message":"Konto gesperrt"} yields Konto gesperrt. A body
        // without a message property leaves the text null.
        if (apiExceptionResponse.Contains('{'))
        {
            try
            {
                using JsonDocument doc = JsonDocument.Parse(apiExceptionResponse);
                if (doc.RootElement.TryGetProperty("message", out JsonElement element))
                {
                    fehlermeldung = element.GetString();
                }
            }
            catch (JsonException)
            {
                // Kein JSON, etwa eine HTML-Fehlerseite: die allgemeine Fehlermeldung unten.
            }
        } else
        {
            fehlermeldung = apiExceptionResponse;
        }

        // Strips every double quote, so a plain body of "Nicht gefunden", quotes included, becomes
        // Nicht gefunden.
        fehlermeldung = fehlermeldung?.Replace("\"", "");

        return fehlermeldung ?? "Ein unerwarteter Fehler ist aufgetreten";
    }
}
