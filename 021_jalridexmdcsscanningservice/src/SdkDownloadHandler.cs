/*
 * Downloads an object straight through the object downloader with no extra steps, logging a
 * DownloadObjectException and returning it as invalid content.
 */
using jalridex.mdcs.common;
using jalridex.mdss.downloader;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class SdkDownloadHandler : IDownloadHandler
    {
        private readonly IObjectDownloader _objectDownloader;

        public SdkDownloadHandler(IObjectDownloader objectDownloader)
        {
            _objectDownloader = objectDownloader;
        }

        public async Task<ContentData> Handle(ScanningData scanningData, DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Only DownloadObjectException is converted; other exception types reach the
                // caller unchanged.
                return await _objectDownloader.DownloadObject(downloadObjectInformation, cancellationToken);
            }
            catch (DownloadObjectException e)
            {
                Serilog.Log.Error(e, "Failed to download object.");
                return StreamContentData.GetInvalidStreamContentData(e);
            }
        }
    }
}
