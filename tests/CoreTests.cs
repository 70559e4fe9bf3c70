/*
 * Unit tests for core services that need no server. Credentials are written, read back and removed
 * through the shared storage location. Passwords are hashed for checking or reversibly encoded,
 * and custom institution Ids are mapped to module status. Unit type names get singular and plural
 * forms, server error bodies are reduced to one message, and module files are listed relative to
 * the module folder.
 */
using Schule_als_Staat.Core.Data;
using Schule_als_Staat.Core.Services;
using Xunit;

namespace Schule_als_Staat.Tests;

public class CoreTests
{
    [Fact]
    public async Task SchulCredentials_WerdenGespeichertGelesenUndGeloescht()
    {
        // The stored values must read back as an equal record, so the password's space and digits
        // come through unchanged.
        await SchulCredentialsService.StoreSchulCredentialsAsync(7, "Geheim 123");

        Assert.True(SchulCredentialsService.AreSchulCredentialsStored());
        Assert.Equal(new SchulCredentials(7, "Geheim 123"), await SchulCredentialsService.GetStoredSchulCredentialsAsync());
        SchulCredentialsService.DeleteStoredSchulCredentials();
        Assert.False(SchulCredentialsService.AreSchulCredentialsStored());
    }

    [Fact]
    public void Passwoerter_HashUndBase64()
    {
        var hash = PasswordService.HashPassword("Stadtpark2026");

        Assert.True(PasswordService.VerifyPassword("Stadtpark2026", hash));
        Assert.False(PasswordService.VerifyPassword("stadtpark2026", hash));
        // Unlike the hash, this encoding is reversible. The fixed string checks that non-ASCII
        // letters encode the same way on every run and decode back exactly.
        Assert.Equal("w6Rww7w=", PasswordService.EncryptPassword("äpü"));
        Assert.Equal("äpü", PasswordService.DecryptPassword("w6Rww7w="));
    }

    /// <summary>
    /// The cases sit on both sides of each boundary: -3 and -6 lie inside the module range, and -2
    /// and -7 lie just outside it.
    /// </summary>
    [Theory]
    [InlineData(-2, false)]
    [InlineData(-3, true)]
    [InlineData(-6, true)]
    [InlineData(-7, false)]
    public void CustomStaatlicheInstitution_IstModulNurVonMinus6BisMinus3(int id, bool istModul)
    {
        var institution = CustomStaatlicheInstitutionService.GetCustomStaatlicheInstitutionFromId(id);

        Assert.Equal(istModul, ModulService.GetIsCustomStaatlicheInstitutionEinModul(institution));
    }

    [Fact]
    public void UnitTypeName_SingularUndPlural()
    {
        Assert.Equal("Schulklasse", Konstanten.GetUnitTypeName(UnitTypeE.Schulklasse, Konstanten.SingularPluralEnum.Singular));
        Assert.Equal("Schulklassen", Konstanten.GetUnitTypeName(UnitTypeE.Schulklasse, Konstanten.SingularPluralEnum.Plural));
        Assert.Equal("Benutzer", Konstanten.GetUnitTypeName(UnitTypeE.Benutzer, Konstanten.SingularPluralEnum.Plural));
    }

    /// <summary>
    /// The first case also shows that escaped quotes inside the message are dropped. Plain text
    /// passes through as it is, and JSON without a message falls back to the generic text.
    /// </summary>
    [Theory]
    [InlineData("{\"message\": \"Die Schule ist \\\"gesperrt\\\"\"}", "Die Schule ist gesperrt")]
    [InlineData("Zeitüberschreitung", "Zeitüberschreitung")]
    [InlineData("{\"title\": \"Bad Request\"}", "Ein unerwarteter Fehler ist aufgetreten")]
    public void ApiExceptionErrorMessage_WirdGelesen(string response, string fehlermeldung)
    {
        Assert.Equal(fehlermeldung, ApiExceptionErrorMessageDeserializer.DeserializeErrorMessage(response));
    }

    [Fact]
    public void ModulDateipfade_SindRelativZumModulOrdner()
    {
        var moduleDirectoryPath = Data.GetLocalModuleDirectoryPath();
        // Clearing the module folder first leaves only the two files written below, so the
        // expected listing is exact. The folder is removed again at the end.
        if (Directory.Exists(moduleDirectoryPath)) Directory.Delete(moduleDirectoryPath, true);
        Directory.CreateDirectory(Data.GetLocalModulDirectoryPath(ModulE.Zollamt) + "/de");
        File.WriteAllText(Path.Combine(Data.GetLocalModulDirectoryPath(ModulE.Zollamt), "de", "Texte.txt"), "");
        File.WriteAllText(Path.Combine(Data.GetLocalModulDirectoryPath(ModulE.Zollamt), ModulService.GetModulDllName(ModulE.Zollamt)), "");

        var pfade = ModulService.GetAllModulRelativeFilePathsAsync();

        // Paths use forward slashes and include the empty file in the language subfolder. Order
        // makes the comparison independent of how the files were enumerated.
        Assert.Equal(["Zollamt/de/Texte.txt", "Zollamt/ZollamtModul.dll"], pfade.Order());
        Directory.Delete(moduleDirectoryPath, true);
    }
}
