/*
 * Fetches an object's content for scanning and reports download failures. The factory chooses a
 * download handler from the download information, and that handler does the actual work. When the
 * result's status is Failed, it logs the file, scan and storage details in one error entry. It
 * returns the result whatever its status, so callers must check ObjectContentDataStatus
 * themselves.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.downloader;
using Serilog;

namespace jalridex.mdcs.scanning.service;

internal sealed class GetObjectStreamService(IDownloadHandlersFactory downloadHandlersFactory) : IGetObjectStreamService
{
    private readonly IDownloadHandlersFactory _downloadHandlersFactory = downloadHandlersFactory ?? throw new ArgumentNullException(nameof(downloadHandlersFactory));
    
    public async Task<ContentData> GetObjectStream(ScanningData scanningData, DownloadObjectInformation downloadObjectInformation, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The handler is created fresh from the download information on every call, so the way the
        // object is fetched is chosen per request.
        var processedData = await _downloadHandlersFactory
            .CreateDownloadHandler(downloadObjectInformation)
            .Handle(scanningData, downloadObjectInformation, cancellationToken);

        if (processedData.ObjectContentDataStatus == ObjectContentDataStatus.Failed)
        {
            var fileInformation = scanningData.File.GetLogInfo();
            var scanInformation = scanningData.Scan.GetLogInfo();
            var storageInformation = scanningData.Storage.GetLogInfo();
                
            // The message template joins the three templates in file, scan, storage order, and the
            // argument arrays are concatenated in that same order so each placeholder gets its
            // matching value.
            Log.Error(
                "Failed to download\n Object" + fileInformation.Template 
                + "\n Scan" + scanInformation.Template + "\n Storage" + storageInformation.Template,
                fileInformation.DataObjects.Concat(scanInformation.DataObjects).Concat(storageInformation.DataObjects).ToArray()
            );
        }

        // A failed result is still returned after logging rather than thrown, so the caller
        // decides how to treat the failure.
        return processedData;
    }
}
