using System.Runtime.CompilerServices;

namespace jalridex.mdcs.common;

public static class StreamExtensions
{
    public static void ResetPosition(this Stream stream) => stream.Position = 0;

    /// <summary>
    /// Reads the stream from its current position in chunks of chunkSize bytes; only the last chunk may be shorter.
    /// </summary>
    public static async IAsyncEnumerable<byte[]> ReadChunks(this Stream stream, int chunkSize,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        while (true)
        {
            var buffer = new byte[chunkSize];
            var read = await stream.ReadAtLeastAsync(buffer, chunkSize, throwOnEndOfStream: false, cancellationToken).ConfigureAwait(false);
            if (read == 0) yield break;
            yield return read == chunkSize ? buffer : buffer[..read];
            if (read < chunkSize) yield break;
        }
    }
}
