/*
 * Declares one call that builds a stream from the downloader's ContentData, taking a required
 * cancellation token.
 */
using jalridex.mdss.downloader;

namespace jalridex.mdss.remediations;

public interface IStreamHelper
{
    Task<Stream> CreateFromContentData(
        ContentData contentData,
        CancellationToken cancellationToken);
}
