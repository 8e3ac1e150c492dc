/*
 * Encrypts and decrypts stream content with AES-CBC under a key that is read from the environment
 * on each call. Wrapping returns a lazy stream that yields the IV first and then ciphertext,
 * produced as the plain stream is read. Unwrapping consumes that IV from the front and returns a
 * stream that decrypts as it is read, with the same key, mode and padding.
 */
using System.Security.Cryptography;

namespace jalridex.mdss.remediations;

/// <summary>
/// Wraps and unwraps the content of NFS storages with SISL wrapping (vendor type NfsSisl): AES-CBC
/// with PKCS7 padding under the key given in SISL_ENCRYPTION_KEY (base64 of 16, 24 or 32 bytes).
/// A wrapped stream starts with its random IV.
/// </summary>
public static class SislEncryption
{
    public const string KeyVariable = "SISL_ENCRYPTION_KEY";

    public static Stream WrapsStream(Stream plainStream, bool leaveOpen)
    {
        using var aes = CreateAes();
        aes.GenerateIV();
        // In Read mode the CryptoStream encrypts as the caller pulls bytes, and leaveOpen decides
        // whether disposing the returned stream also disposes plainStream.
        return new PrefixedStream(aes.IV, new CryptoStream(plainStream, aes.CreateEncryptor(), CryptoStreamMode.Read, leaveOpen));
    }

    public static Stream UnwrapsStream(Stream wrappedStream, bool leaveOpen = false)
    {
        using var aes = CreateAes();
        // BlockSize is in bits, and AES uses 128, so the IV is 16 bytes; ReadExactly throws if the
        // stream ends before that.
        var iv = new byte[aes.BlockSize / 8];
        wrappedStream.ReadExactly(iv);
        aes.IV = iv;
        return new CryptoStream(wrappedStream, aes.CreateDecryptor(), CryptoStreamMode.Read, leaveOpen);
    }

    private static Aes CreateAes()
    {
        var key = Environment.GetEnvironmentVariable(KeyVariable);
        if (string.IsNullOrEmpty(key))
        {
            throw new InvalidOperationException($"The environment variable {KeyVariable} is not set.");
        }

        var aes = Aes.Create();
        // A value that is not base64 makes FromBase64String throw, and the Key setter rejects a
        // decoded length other than 16, 24 or 32 bytes.
        aes.Key = Convert.FromBase64String(key);
        aes.Mode = CipherMode.CBC;
        aes.Padding = PaddingMode.PKCS7;
        return aes;
    }

    private sealed class PrefixedStream(byte[] prefix, Stream inner) : Stream
    {
        private int _read;

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override int Read(byte[] buffer, int offset, int count) => Read(buffer.AsSpan(offset, count));

        /// <summary>
        /// Serves prefix bytes until all are read and never mixes them with inner bytes in one
        /// call: with a 16-byte prefix and a 10-byte buffer, reads return 10, then 6, then go to
        /// the inner stream.
        /// </summary>
        public override int Read(Span<byte> buffer)
        {
            if (_read >= prefix.Length)
            {
                return inner.Read(buffer);
            }

            var count = Math.Min(buffer.Length, prefix.Length - _read);
            prefix.AsSpan(_read, count).CopyTo(buffer);
            _read += count;
            return count;
        }

        /// <summary>
        /// While prefix bytes remain, they are copied synchronously and returned as a completed
        /// task.
        /// </summary>
        public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) =>
            _read >= prefix.Length ? inner.ReadAsync(buffer, cancellationToken) : ValueTask.FromResult(Read(buffer.Span));

        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) =>
            ReadAsync(buffer.AsMemory(offset, count), cancellationToken).AsTask();

        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
