namespace Schule_als_Staat.Core.Data;

/// <summary>
/// The stored credentials of the school; Passwort holds the encoded password.
/// </summary>
public record SchulCredentials(int SchulId, string Passwort);
