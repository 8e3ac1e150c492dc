/*
 * Asynchronously decodes an HTTP request body stream into a string.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.api.gateway
{
    public interface IHttpRequestReader
    {
        Task<string> DecodeStream(Stream requestBody, CancellationToken cancellationToken = default);
    }
}
