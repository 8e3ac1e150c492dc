/*
 * Downloads an object through the shared object downloader and turns failure into an invalid
 * content result instead of an exception. Handle calls TryToDownloadObject, which maps a
 * DownloadObjectException to invalid content. Handle then returns any result whose status is not
 * Invalid; otherwise it logs against the scan and returns fresh invalid content.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.downloader;
using Serilog;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class RestNetworkCredentialsDownloadHandler : IDownloadHandler
    {
        private readonly IObjectDownloader _objectDownloader;

        public RestNetworkCredentialsDownloadHandler(IObjectDownloader objectDownloader)
        {
            // A null downloader is rejected here instead of failing later inside
            // TryToDownloadObject.
            _objectDownloader = objectDownloader ?? throw new ArgumentNullException(nameof(objectDownloader));
        }

        public async Task<ContentData> Handle(ScanningData scanningData, DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var downloadContentData = await TryToDownloadObject(downloadObjectInformation, cancellationToken);
            if (downloadContentData.ObjectContentDataStatus != ObjectContentDataStatus.Invalid)
            {
                return downloadContentData;
            }

            var templateLog = scanningData.Scan.GetLogInfo();
            Log.Error($"Could not retrieve presigned url for file {templateLog.Template}", templateLog.DataObjects.ToArray());
            // The invalid result returned here carries a new exception, so the one caught in
            // TryToDownloadObject is not passed on.
            return StreamContentData.GetInvalidStreamContentData(new DownloadObjectException("Could not retrieve presigned url for file "));
        }

        private async Task<ContentData> TryToDownloadObject(DownloadObjectInformation downloadObjectInformation,
            CancellationToken cancellationToken = default)
        {
            try
            {
                return await _objectDownloader.DownloadObject(downloadObjectInformation, cancellationToken);
            }
            catch (DownloadObjectException e)
            {
                return StreamContentData.GetInvalidStreamContentData(e);
            }
        }
    }
}
