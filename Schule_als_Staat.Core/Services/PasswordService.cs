/*
 * Hashes and checks passwords with BCrypt, and converts a password to and from a Base64 string of
 * its UTF-8 bytes.
 */
using BCrypt.Net;
using System.Text;

namespace Schule_als_Staat.Core.Services;

public static class PasswordService
{
    public static string HashPassword(string password)
    {
        // Uses work factor 12, and BCrypt embeds a generated salt in the returned hash, which
        // VerifyPassword reads back.
        return BCrypt.Net.BCrypt.HashPassword(password, 12);
    }

    /// <summary>
    /// A reversible encoding with no key involved, so DecryptPassword recovers the exact input.
    /// </summary>
    public static string EncryptPassword(string password)
    {
        var passwordBytes = Encoding.UTF8.GetBytes(password);

        return Convert.ToBase64String(passwordBytes);
    }

    public static string DecryptPassword(string passwordByteString)
    {
        byte[] newPasswordBytes = Convert.FromBase64String(passwordByteString);

        return Encoding.UTF8.GetString(newPasswordBytes);
    }

    public static bool VerifyPassword(string gegebenesPassword, string hashedPassword)
    {
        return BCrypt.Net.BCrypt.Verify(gegebenesPassword, hashedPassword);
    }
}
