using System.Security.Cryptography;

namespace jalridex.mdcs.common;

public static class SecureToken
{
    private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// A cryptographically random token of the given number of letters and digits (URL-safe).
    /// </summary>
    public static string GenerateSecureToken(int length) => RandomNumberGenerator.GetString(Alphabet, length);
}
