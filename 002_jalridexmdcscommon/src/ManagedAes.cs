/*
 * Runs AES in CBC mode with PKCS7 padding, using the key and IV from the injected ICryptoKey,
 * either on whole strings or by wrapping streams. Each operation calls CreateAes for a new Aes
 * instance, so calls share no cipher state, only the key and IV. The string methods turn text into
 * UTF-8 bytes, encrypt them and Base64-encode the result, and decryption reverses those steps. The
 * stream methods return a cleanup action, which the caller runs once it has finished with the
 * returned stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.ServiceModel.Channels;

namespace jalridex.mdcs.common
{
    internal sealed class ManagedAes : IManagedAes
    {
        private readonly ICryptoKey _cryptoKey;
        
        public ManagedAes(ICryptoKey cryptoKey)
        {
            _cryptoKey = cryptoKey ?? throw new ArgumentNullException(nameof(cryptoKey));
        }

        /// <summary>
        /// The returned CryptoStream reads ciphertext from encStream and yields plaintext. The
        /// cleanup action closes it and clears the Aes key material, so the caller should read to
        /// the end before running cleanup.
        /// </summary>
        public Stream DecryptStream(Stream encStream, out Action cleanup)
        {
            if (encStream == null)
            {
                // A null stream raises ArgumentException, with the parameter name as its message.
                throw new ArgumentException(nameof(encStream));
            }
                
            var aesAlg = CreateAes();

            // Create a decryptor to perform the stream transform.
            var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            
            // Create the streams used for decryption.
            var csDecrypt = new CryptoStream(encStream, decryptor, CryptoStreamMode.Read);

            cleanup = () =>
            {
                csDecrypt.Close();
                aesAlg.Clear();
            };
            return csDecrypt;
        }

        public CryptoStream EncryptStream(Stream outputStream, 
            out Action cleanup)
        {
            if (outputStream == null)
            {
                throw new ArgumentException(nameof(outputStream));
            }
                
            var aesAlg = CreateAes();

            // Create an encryptor to perform the stream transform.
            var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            
            // Create the stream used for encryption.
            var csEncrypt = new CryptoStream(outputStream, encryptor, CryptoStreamMode.Read);

            // This cleanup clears only the Aes instance; the caller still owns the returned
            // CryptoStream and must dispose it.
            cleanup = () =>
            {
                aesAlg.Clear();
            };
            return csEncrypt;
        }

        public string EncryptUtf8ToBase64(string plainText)
        {
            // No byte-order mark is written, and invalid text such as a lone surrogate throws
            // instead of being replaced.
            var utf8 = new UTF8Encoding(false, true);
            var plainBytes = utf8.GetBytes(plainText);
            return Convert.ToBase64String(Encrypt(plainBytes));
        }
        public string DecryptUtf8FromBase64(string cipherText)
        {
            var utf8 = new UTF8Encoding(false, true);
            // Convert throws FormatException on text that is not Base64; an empty string decodes
            // to an empty array, which Decrypt rejects.
            var encryptedBytes = Convert.FromBase64String(cipherText);
            return utf8.GetString(Decrypt(encryptedBytes));
        }

        private byte[] Encrypt(byte[] plainBytes)
        {
            // An empty plaintext is rejected, so EncryptUtf8ToBase64 of an empty string throws.
            if (plainBytes == null || plainBytes.Length == 0)
            {
                throw new ArgumentException(nameof(plainBytes));
            }

            using (var aesAlg = CreateAes())
            {
                // Create an encryptor to perform the stream transform.
                using (var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV))
                {
                    using (var msEncrypt =new MemoryStream())
                    {
                        using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (var swEncrypt = new BinaryWriter(csEncrypt))
                            {
                                swEncrypt.Write(plainBytes);
                            }
                            // Disposing the BinaryWriter first closes the CryptoStream, which
                            // writes the final padded block; ToArray still works on the closed
                            // MemoryStream. For example, 5 plaintext bytes produce 16 cipher
                            // bytes, and 16 produce 32.
                            return msEncrypt.ToArray();
                        }
                    }
                }
            }
        }

        private byte[] Decrypt(byte[] encryptedBytes)
        {
            if (encryptedBytes == null || encryptedBytes.Length == 0)
            {
                throw new ArgumentException(nameof(encryptedBytes));
            }
                
            using (var aesAlg = CreateAes())
            {
                // Create a decryptor to perform the stream transform.
                using (var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    // Create the streams used for decryption.
                    using (var msDecrypt = new MemoryStream(encryptedBytes))
                    {
                        using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                        {
                            using (var srDecrypt = new BinaryReader(csDecrypt))
                            {
                                // PKCS7 plaintext is always shorter than its ciphertext, so a
                                // buffer taken for encryptedBytes.Length holds all of it; for
                                // example, 32 cipher bytes decrypt to between 17 and 31 bytes.
                                var bufferManager = BufferManager.CreateBufferManager(Int32.MaxValue, Int32.MaxValue);
                                byte[] plainBytes = bufferManager.TakeBuffer(encryptedBytes.Length);
                                byte[] returnBytes;
                                UInt32 offset = 0;
                                // The loop reads until Read returns 0, advancing offset each time;
                                // the padding is checked at the end of the stream, so a wrong key
                                // or damaged data throws CryptographicException.
                                while (true)
                                {
                                    // TakeBuffer may hand back a larger buffer than requested, so
                                    // the free space is counted from plainBytes.Length, not from
                                    // the requested size.
                                    int count = srDecrypt.Read(plainBytes, (int)offset, plainBytes.Length - (int)offset);
                                    if (count == 0)
                                        break;
                                    offset += (UInt32)count;
                                }
                                // Only the offset bytes actually decrypted are copied out before
                                // the pooled buffer goes back.
                                returnBytes = new byte[offset];
                                Array.Copy(plainBytes, returnBytes, (int)offset);
                                bufferManager.ReturnBuffer(plainBytes);
                                return returnBytes;
                            }
                        }
                    }
                }
            }
        }

        private Aes CreateAes()
        {
            var aesAlg = Aes.Create();
            if (aesAlg == null)
                throw new ApplicationException("AES algorithm should have been created");

            // A 32-byte key, as the factory supplies, selects AES-256; the IV must be 16 bytes,
            // one AES block.
            aesAlg.Key = _cryptoKey.Key;
            aesAlg.IV = _cryptoKey.Iv;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;

            return aesAlg;
        }
    }
}
