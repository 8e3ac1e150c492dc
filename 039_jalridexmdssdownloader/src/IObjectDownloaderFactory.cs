/*
 * Contract for choosing the IObjectDownloader that will handle a given object description.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.downloader
{
    public interface IObjectDownloaderFactory
    {
        IObjectDownloader CreateObjectDownloader(DownloadObjectInformation downloadObjectInformation);
    }
}
