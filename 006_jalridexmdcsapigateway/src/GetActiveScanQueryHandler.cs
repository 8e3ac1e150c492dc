/*
 * Builds a snapshot of one scan. It loads the scan, then its storage, then that scan's statistics
 * from the report manager, and then picks a file to show as active. A missing scan or storage
 * returns NotFound with no scan data. The active file is the one whose id the caller passed; if
 * none was passed, it is the provider's smallest in-progress file by discovery order. Either way,
 * a missing file gives ActiveFileDto.Empty. The result combines scan fields, storage names, file
 * counts and converted compliance stats.
 */
using MediatR;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway;

internal class GetActiveScanQueryHandler : IRequestHandler<GetActiveScanQueryRequest, GetActiveScanQueryResponse>
{
    private readonly IFileProvider _fileProvider;
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly IReportManager _reportManager;

    public GetActiveScanQueryHandler(IFileProvider fileProvider, IScanProvider scanProvider, IStorageProvider storageProvider, IReportManager reportManager)
    {
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
    }

    public async Task<GetActiveScanQueryResponse> Handle(GetActiveScanQueryRequest request, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        Scan scan = await _scanProvider.GetById(request.ScanId, cancellationToken).ConfigureAwait(false);
        if (scan == null)
        {
            return new GetActiveScanQueryResponse { Result = GetActiveScanQueryResponse.ResultType.NotFound };
        }

        // The storage is loaded by the scan's own StorageId; it supplies the service and storage
        // names.
        Storage storage = await _storageProvider.GetById(scan.StorageId, cancellationToken).ConfigureAwait(false);
        if (storage == null)
        {
            return new GetActiveScanQueryResponse { Result = GetActiveScanQueryResponse.ResultType.NotFound };
        }

        // Statistics are requested for a one-id array, and First takes the single entry; an empty
        // result would throw.
        var scanStatisticsResult = await _reportManager.GetScansStatisticsResults(new[] { scan.Id }, cancellationToken)
            .ConfigureAwait(false);
        var scanStatistics = scanStatisticsResult.First();

        // The active-file lookup runs only after both NotFound checks have passed.
        ActiveFileDto activeFileDto = await GetActiveFile(request, cancellationToken).ConfigureAwait(false);

        var activeScan =  new ActiveScanDto
        {
            Id = scan.Id,
            Name = scan.Name,
            ServiceName = storage.StorageType.Name,
            StorageName = storage.Name,
            StartTime = scan.StartTime,
            StopTime = scan.StopTime,
            ScanType = scan.ScanType.ToString(),
            ActiveFileDto = activeFileDto,
            ScanningState = scan.ScanningState,
            DiscoveryState = scan.DiscoveryState,
            ScanStatusDto = new ScanStatusDto
            {
                PendingFilesCount = scanStatistics.PendingFilesCount,
                TotalFilesCount = scanStatistics.TotalFilesCount,
                AllowedFilesCount = scanStatistics.AllowedFilesCount,
                BlockedFilesCount = scanStatistics.BlockedFilesCount,
                ProcessingFailedCount = scanStatistics.ProcessingFailedCount,
                ProcessedFilesCount = scanStatistics.ProcessedFilesCount
            },
            
            ScanStatsDto = ComplianceViolationsAndSecurityAlertsStatsToScanStatsDtoConverter.Convert(scan.ScanStats)
        };
        
        return new GetActiveScanQueryResponse
        {
            Result = GetActiveScanQueryResponse.ResultType.Success,
            Scan = activeScan
        };
    }

    private async Task<ActiveFileDto> GetActiveFile(GetActiveScanQueryRequest request,
        CancellationToken cancellationToken)
    {
        // A null, empty or whitespace ActiveFileId falls back to the smallest in-progress file of
        // the requested scan.
        if (string.IsNullOrWhiteSpace(request.ActiveFileId))
        {
            return await GetSmallestActiveFile(request.ScanId, cancellationToken)
                .ConfigureAwait(false);
        }

        // An explicit file id is looked up directly by id.
        File activeFile = await _fileProvider.GetById(request.ActiveFileId, cancellationToken).ConfigureAwait(false);
        if (activeFile == null)
        {
            return ActiveFileDto.Empty;
        }

        return new ActiveFileDto
        {
            Id = activeFile.Id,
            Name = activeFile.Name,
            Progress = GetOverallProgress(activeFile)
        };
    }

    /// <summary>
    /// Overall progress is the integer mean of upload and scan progress, truncated toward zero:
    /// upload 75 and scan 40 give 115 / 2 = 57.
    /// </summary>
    private static int GetOverallProgress(File activeFile)
    {
        return (activeFile.Progress.Upload + activeFile.Progress.Scan) / 2;
    }

    /// <summary>
    /// Builds the same DTO shape as GetActiveFile, for whichever file the provider picks for this
    /// scan id.
    /// </summary>
    private async Task<ActiveFileDto> GetSmallestActiveFile(string scanId, CancellationToken cancellationToken)
    {
        File activeFile =
            await _fileProvider.GetTheSmallestFileInProgressByDiscoveryOrder(scanId, cancellationToken).ConfigureAwait(false);
        if (activeFile == null)
        {
            return ActiveFileDto.Empty;
        }

        return new ActiveFileDto
        {
            Id = activeFile.Id,
            Name = activeFile.Name,
            Progress = GetOverallProgress(activeFile)
        };
    }
}
