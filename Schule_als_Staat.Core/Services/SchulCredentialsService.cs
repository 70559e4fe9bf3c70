/*
 * Persists a school id and password as Schul-Credentials.json in the core directory, keeping the
 * password Base64-encoded on disk and decoded in memory. Store and Get are inverses through
 * PasswordService's encode and decode. Reading while AreSchulCredentialsStored is false throws,
 * since the file is missing.
 */
using Schule_als_Staat.Core.Data;
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Schule_als_Staat.Core.Services;

public static class SchulCredentialsService
{
    public static async Task<SchulCredentials> GetStoredSchulCredentialsAsync()
    {
        var credentialsString = await File.ReadAllTextAsync(GetJsonFilePath());
        // A JSON null literal deserializes to null and becomes a NullReferenceException, and the
        // with-expression then returns a copy holding the decoded password.
        var schulCredentials = JsonSerializer.Deserialize<SchulCredentials>(credentialsString) ?? throw new NullReferenceException();
        var passwort = PasswordService.DecryptPassword(schulCredentials.Passwort);
        return schulCredentials with {Passwort =  passwort};
    }

    public static bool AreSchulCredentialsStored()
    {
        return File.Exists(GetJsonFilePath());
    }

    public static async Task StoreSchulCredentialsAsync(int schulId, string eingegebenesKlartextPasswort)
    {
        string encryptedPassword = PasswordService.EncryptPassword(eingegebenesKlartextPasswort);
        var jsonFilePath = GetJsonFilePath();
        var jsonContent = JsonSerializer.Serialize(new SchulCredentials(schulId, encryptedPassword));
        // Overwrites any existing file, and the core directory must already exist because
        // WriteAllTextAsync does not create it.
        await File.WriteAllTextAsync(jsonFilePath, jsonContent);
    }

    private static string GetJsonFilePath() 
    {
        return Path.Combine(Data.Data.GetLocalCoreDirectoryPath(), "Schul-Credentials.json");
    }

    public static void DeleteStoredSchulCredentials()
    {
        if(AreSchulCredentialsStored())
        {
            File.Delete(GetJsonFilePath());
        }
    }
}
