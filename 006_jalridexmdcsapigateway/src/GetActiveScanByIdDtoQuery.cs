/*
 * Builds the live status view of one scan. It combines the scan record, its storage's type and
 * name, the scan's statistics from the report manager, per-scan stats converted to a DTO, and the
 * file currently being processed. The active file is the one whose id the caller supplied; when
 * none is given, it is the smallest in-progress file in discovery order, chosen by the file
 * provider. Data is loaded step by step because the storage lookup needs the scan's StorageId.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.api.gateway;

internal sealed class GetActiveScanByIdDtoQuery : IGetActiveScanByIdDtoQuery
{
    private readonly IReportManager _reportManager;
    private readonly IFileProvider _fileProvider;
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly string _scanId;
    private readonly string _activeFileId;

    /// <summary>
    /// Only scanId is required. activeFileId may be null or blank, which switches to the
    /// smallest-in-progress-file lookup.
    /// </summary>
    public GetActiveScanByIdDtoQuery(IReportManager reportManager, IFileProvider fileProvider,
        IScanProvider scanProvider, IStorageProvider storageProvider, string scanId, string activeFileId)
    {
        _reportManager = reportManager ?? throw new ArgumentNullException(nameof(reportManager));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _scanId = scanId ?? throw new ArgumentNullException(nameof(scanId));
        _activeFileId = activeFileId;
    }

    public async Task<ActiveScanDto> Execute(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scan = await _scanProvider.GetById(_scanId, cancellationToken).ConfigureAwait(false);
        var storage = await _storageProvider.GetById(scan.StorageId, cancellationToken).ConfigureAwait(false);
        var serviceName = storage.StorageType.Name;
        // Statistics are requested for a single scan id, so the first result is taken as this
        // scan's counts.
        var scanStatesResults =
            await _reportManager.GetScansStatisticsResults(new[] {scan.Id}, cancellationToken).ConfigureAwait(false);
        var scanStatistics = scanStatesResults.First();
        var activeFileDto = await GetActiveFile(cancellationToken).ConfigureAwait(false);

        return new ActiveScanDto
        {
            Id = scan.Id,
            Name = scan.Name,
            ServiceName = serviceName,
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
    }

    /// <summary>
    /// Resolves the active file. A blank id defers to GetSmallestActiveFile, and an id that does
    /// not resolve to a file gives ActiveFileDto.Empty rather than null.
    /// </summary>
    private async Task<ActiveFileDto> GetActiveFile(CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(_activeFileId))
        {
            var smallestActiveFile = await GetSmallestActiveFile(cancellationToken).ConfigureAwait(false);
            return smallestActiveFile;
        }

        var activeFile = await _fileProvider.GetById(_activeFileId, cancellationToken).ConfigureAwait(false);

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
    /// Overall progress is the integer mean of upload and scan progress, truncated. For example,
    /// Upload 100 and Scan 51 give (100 + 51) / 2 = 75.
    /// </summary>
    private static int GetOverallProgress(File activeFile)
    {
        return (activeFile.Progress.Upload + activeFile.Progress.Scan) / 2;
    }

    /// <summary>
    /// Asks the file provider for this scan's smallest in-progress file by discovery order. If
    /// there is no such file it returns ActiveFileDto.Empty, matching the not-found case in
    /// GetActiveFile.
    /// </summary>
    private async Task<ActiveFileDto> GetSmallestActiveFile(CancellationToken cancellationToken)
    {
        var activeFile = await _fileProvider.GetTheSmallestFileInProgressByDiscoveryOrder(_scanId, cancellationToken)
            .ConfigureAwait(false);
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
