/*
 * Generates random keys as Base64 text from the system's cryptographic random number generator.
 */
using System.Security.Cryptography;
using jalridex.mdss.database.common;

namespace jalridex.mdss.security;

public interface IKeyGenerator
{
    string GenerateKey();
    
}

public sealed class KeyGenerator : IKeyGenerator
{
    /// <summary>
    /// 32 bytes encode to 44 Base64 characters.
    /// </summary>
    private const int KeySizeInBytes = 32;
    public string GenerateKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(KeySizeInBytes));
}
