/*
 * Derives an AES key from a passphrase with Rfc2898DeriveBytes, using 300 iterations and the fixed
 * Salt, and pairs it with a given IV. The constructor rejects a null or empty passphrase, a
 * non-positive length and a null IV. The key itself is derived lazily on the first Key read and
 * then cached.
 */
using System;
using System.Security.Cryptography;

namespace jalridex.mdcs.common
{
    internal sealed class SaltedCryptoKey : ICryptoKey
    {
        private const int SaltIterations = 300;
        private static readonly byte[] Salt = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private readonly Lazy<byte[]> _key;

        public SaltedCryptoKey(string passPhrase, int keyBytes, byte[] iv)
        {
            if (string.IsNullOrEmpty(passPhrase))
            {
                throw new ArgumentException(nameof(passPhrase));
            }

            if (keyBytes <= 0)
            {
                throw new ArgumentException(nameof(keyBytes));
            }
            
            _key = new Lazy<byte[]>(() => CreateKey(passPhrase, keyBytes));
            Iv = iv ?? throw new ArgumentException(nameof(iv));
        }

        public byte[] Key => _key.Value;
        public byte[] Iv { get; }

        private static byte[] CreateKey(string passPhrase, int keyBytes)
        {
            using var rfc2898DeriveBytes = new Rfc2898DeriveBytes(passPhrase, Salt, SaltIterations);
            // With fixed salt and iteration count, the same passphrase and length always give the
            // same key; keyBytes 32 yields 32 bytes.
            return rfc2898DeriveBytes.GetBytes(keyBytes);
        }
    }
}
