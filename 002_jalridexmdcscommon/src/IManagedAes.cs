/*
 * Contracts for AES encryption of streams and of UTF-8 strings carried as Base64, plus a factory
 * for instances with a default or a given key. The stream methods hand back a cleanup action that
 * the caller runs after use.
 */
using System.Security.Cryptography;

namespace jalridex.mdcs.common;

public interface IManagedAes
{
    Stream DecryptStream(Stream encStream, out Action cleanup);
    CryptoStream EncryptStream(Stream outputStream, out Action cleanup);
    string EncryptUtf8ToBase64(string plainText);
    string DecryptUtf8FromBase64(string cipherText);
}

public interface IManagedAesFactory
{
    IManagedAes CreateManagedAes();
    IManagedAes CreateManagedAes(string key);
    IManagedAes CreateManagedAesUsingObfuscatedKey();
}
