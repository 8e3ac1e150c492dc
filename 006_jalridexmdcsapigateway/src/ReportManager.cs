/*
 * Turns cached scan data into report figures. Both methods load the cache entries for the given
 * scan ids through the scan cache manager. One maps each entry to per-scan statistics, and the
 * other sums a few counters across all entries into a single chart point. Missing values count as
 * zero.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal interface IReportManager
{
    /// <summary>
    /// Retrieves scan statistics for a list of scans
    /// </summary>
    Task<IEnumerable<ScanStatisticsResult>> GetScansStatisticsResults(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves scan chart data for a list of scans
    /// </summary>
    Task<ScanChartDataItemResult> GetScanChartDataItemResult(IEnumerable<string> scanIds, CancellationToken cancellationToken = default);
}

internal sealed class ReportManager : IReportManager
{
    private readonly IScanCacheManager _scanCacheManager;

    public ReportManager(IScanCacheManager scanCacheManager)
    {
        _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
    }

    public async Task<IEnumerable<ScanStatisticsResult>> GetScansStatisticsResults(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The ids are materialised once because they are used both for the cache query and later
        // for the missing-id pass.
        var idList = scanIds.ToList();

        var scanCaches = (await _scanCacheManager.GetAll(idList, cancellationToken).ConfigureAwait(false)).ToList();

        // Every nullable cached counter falls back to 0; the pending count comes from the
        // in-progress processing state.
        var resultList = scanCaches
            .Select(o => new ScanStatisticsResult
            {
                Id = o.ScanId,
                AllowedFilesCount = o.ScanResultProcessInfoAllowedFilesCount ?? 0,
                BlockedFilesCount = o.ScanResultProcessInfoBlockedFilesCount ?? 0,
                ProcessedFilesCount = o.ScanResultProcessInfoProcessedFilesCount ?? 0,
                PendingFilesCount = o.ProcessingStateInProgressFilesCount ?? 0,
                ProcessingFailedCount = o.ProcessingStateFailedCount ?? 0,
                TotalFilesCount = o.TotalFilesCount ?? 0
            })
            .ToList();

        // Ids with no cache entry get a result with only Id set, so all their counts are 0. Except
        // also collapses repeats: ids A, B, B with only A cached add a single entry for B.
        resultList.AddRange(
            idList
                .Except(resultList.Select(o => o.Id))
                .Select(id => new ScanStatisticsResult
                {
                    Id = id
                }));

        return resultList;
    }

    public async Task<ScanChartDataItemResult> GetScanChartDataItemResult(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var idList = scanIds.ToList();

        var scanCaches = (await _scanCacheManager.GetAll(idList, cancellationToken).ConfigureAwait(false)).ToList();

        // Sum over nullable values skips nulls, so a scan without a cached value adds nothing, and
        // an empty cache list yields zero for each total.
        return new ScanChartDataItemResult()
        {
            TotalProcessedFilesCounter = scanCaches.Sum(o => o.ProcessingStateAvailableCount) ?? 0,
            TotalProcessedFilesQuantity = scanCaches.Sum(o => o.ProcessingStateAvailableSize) ?? 0,
            SuspiciousFilesCounter = scanCaches.Sum(o => o.ScanResultProcessInfoBlockedFilesCount) ?? 0
        };
    }
}

/// <summary>
/// Per-scan counts as read from the cache, with 0 standing for no value.
/// </summary>
internal sealed class ScanStatisticsResult
{
    internal string Id { get; init; }
    internal long PendingFilesCount { get; init; }
    internal long AllowedFilesCount { get; init; }
    internal long BlockedFilesCount { get; init; }
    internal long TotalFilesCount { get; init; }
    internal long ProcessingFailedCount { get; init; }
    internal long ProcessedFilesCount { get; init; }
}

internal sealed class ScanChartDataItemResult
{
    internal long TotalProcessedFilesCounter { get; init; }
    internal long TotalProcessedFilesQuantity { get; init; }
    internal long SuspiciousFilesCounter { get; init; }
}
