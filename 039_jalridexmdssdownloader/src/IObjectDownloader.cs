/*
 * Contract for fetching one described object asynchronously and returning its content as
 * ContentData, with optional cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;

namespace jalridex.mdss.downloader
{
    public interface IObjectDownloader
    {
        Task<ContentData> DownloadObject(DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default);
    }
}
