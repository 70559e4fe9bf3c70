namespace Schule_als_Staat.Core.Data;

/// <summary>
/// Die gespeicherten Zugangsdaten der Schule; Passwort enthält das verschlüsselte Passwort.
/// </summary>
public record SchulCredentials(int SchulId, string Passwort);
