/*
 * Keeps a scan's per-day statistics rows in step with its files and computes remediation figures
 * for a workflow snapshot's time window. Both methods read projections from the file repository.
 * Daily rows are stored through a separate repository.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.statistics;

/// <inheritdoc />
public sealed class ScanStatsManager : IScanStatsManager
{
    private readonly IFileRepository _fileRepository;
    private readonly IDailyScanStatsRepository _dailyScanStatsRepository;

    public ScanStatsManager(IFileRepository fileRepository, IDailyScanStatsRepository dailyScanStatsRepository)
    {
        // Both repositories are required; a null one fails at construction.
        _fileRepository = fileRepository ?? throw new ArgumentNullException(nameof(fileRepository));
        _dailyScanStatsRepository = dailyScanStatsRepository ?? throw new ArgumentNullException(nameof(dailyScanStatsRepository));
    }

    /// <summary>
    /// Builds one daily stats row per day of the scan (up to now while it runs). A stored day is
    /// kept when it is complete and was written after the day (or the finished scan) ended;
    /// otherwise it is rebuilt from the files and replaces the stored one.
    /// </summary>
    public async Task CreateScanStats(ScanDto scan, bool shouldRefreshDailyStats = false, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The `is` pattern binds before `&&`, so a scan counts as finished only in a terminal
        // state with a stop time after its start. A terminal scan without a valid stop time is
        // treated as still running.
        var isFinished = scan.ScanningState is ScanningState.Completed or ScanningState.Cancelled or ScanningState.Failed && scan.StopTime > scan.StartTime;
        var end = isFinished ? scan.StopTime : DateTime.UtcNow;
        // When several rows share one date, only the first is looked at.
        var stored = (await _dailyScanStatsRepository.GetAllByScanId(scan.Id, cancellationToken))
            .GroupBy(o => o.Date.Date)
            .ToDictionary(g => g.Key, g => g.First());

        List<DailyScanStats> rebuilt = [];
        foreach (var day in scan.StartTime.Range(end).Select(d => DateTime.SpecifyKind(d, DateTimeKind.Utc)))
        {
            cancellationToken.ThrowIfCancellationRequested();
            stored.TryGetValue(day, out var current);
            // A day's end is the next midnight, cut off at the scan's end. Example: a scan still
            // running at 10:00 today gives today a dayEnd of 10:00, so a row written at 09:00 is
            // rebuilt.
            var dayEnd = day.AddDays(1) < end ? day.AddDays(1) : end;
            // Setting shouldRefreshDailyStats rebuilds every day regardless of stored rows.
            if (!shouldRefreshDailyStats && current.IsUpToDate() && current!.LastUpdated >= dayEnd)
            {
                continue;
            }

            var projection = await _fileRepository.GetDailyScanStatsProjection(scan.Id, day, cancellationToken);
            if (current != null)
            {
                // The old row is deleted inside the loop, but its replacement is written only
                // after the loop. The rebuilt row reuses the old Id.
                await _dailyScanStatsRepository.Delete(o => o.Id == current.Id, cancellationToken);
            }
            rebuilt.Add(projection.ToDailyScanStats(current?.Id, scan.TenantId));
        }

        if (rebuilt.Count > 0)
        {
            // All rebuilt days are added in a single call; nothing is added when every day was
            // kept.
            await _dailyScanStatsRepository.Add(rebuilt, cancellationToken);
        }
    }

    /// <inheritdoc />
    public async Task<RemediationsStatisticsProjectionDto> ComputeScanWorkflowSnapshotStats(ScanDto scan, ScanWorkflowSnapshotDto workflowSnapshotDto, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The file projection is limited to the snapshot's id and its start and stop timestamps.
        var projection = await _fileRepository.ComputeRemediationsStatisticsProjection(scan.Id, workflowSnapshotDto.Id,
            workflowSnapshotDto.StartTimestamp, workflowSnapshotDto.StopTimestamp, cancellationToken);
        return projection.ToRemediationsStatisticsProjection();
    }
}
