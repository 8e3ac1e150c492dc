/*
 * Reads a request body to its end, decodes the whole text as Base64 and returns those bytes as
 * UTF-8 text. Cancellation is checked only before reading, text that is not Base64 makes
 * FromBase64String throw FormatException, and disposing the reader also disposes the caller's
 * stream.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace jalridex.mdcs.api.gateway
{
    public sealed class HttpRequestReader : IHttpRequestReader
    {
        public async Task<string> DecodeStream(Stream requestBody, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var sr = new StreamReader(requestBody);
            string content = await sr.ReadToEndAsync().ConfigureAwait(false);
            byte[] bytesContent = System.Convert.FromBase64String(content);
            return Encoding.UTF8.GetString(bytesContent);
        }
    }
}
