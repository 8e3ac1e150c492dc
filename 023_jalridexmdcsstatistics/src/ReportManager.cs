/*
 * Builds per-scan statistics from summed daily scan stats held by the injected repository.
 * GetScansStatisticsResults asks GetSumDailyScanStatsData for all requested scans without date
 * bounds, maps each summed row into a ScanStatisticsResult with null sums read as zero, and then
 * adds a zero-filled result for each requested id that returned no row. GetSumDailyScanStatsData
 * passes its arguments straight to the repository inside TimeMeasure.Measure.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog.Events;

namespace jalridex.mdcs.statistics;

/// <inheritdoc />
public sealed class ReportManager : IReportManager
{
    /// <summary>
    /// Sole dependency, set once in the constructor and used only by GetSumDailyScanStatsData.
    /// </summary>
    private readonly IDailyScanStatsRepository _dailyScanStatsRepository;

    public ReportManager(IDailyScanStatsRepository dailyScanStatsRepository)
    {
        _dailyScanStatsRepository = dailyScanStatsRepository;
    }

    /// <inheritdoc />
    public async Task<IEnumerable<ScanStatisticsResult>> GetScansStatisticsResults(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Materializes the ids once because they are read twice, by the repository query and again
        // by Except below; a lazy source would otherwise be enumerated twice and could yield
        // different ids each time.
        scanIds = [.. scanIds];

        // Null minDate and maxDate are passed, leaving date handling to the repository. Each
        // scalar sum uses ?? 0, so a scan with a row but a null sum reports 0, while the file-type
        // distribution sums are copied without that fallback and o.ScanFilesDistribution is read
        // for every row.
        var result = (await GetSumDailyScanStatsData(scanIds, null, null, cancellationToken))
            .Select(o => new ScanStatisticsResult
            {
                Id = o.ScanId,
                AllowedFilesCount = o.ScanResultProcessInfoAllowedFilesCountSum ?? 0,
                BlockedFilesCount = o.ScanResultProcessInfoBlockedFilesCountSum ?? 0,
                SanitizedFilesCount = o.SanitizedFilesCountSum ?? 0,
                FailedSanitizedFilesCount = o.FailedSanitizedFilesCountSum ?? 0,
                RemediatedFilesCount = o.RemediatedFilesCountSum ?? 0,
                ProcessedFilesCount = o.ScanResultProcessInfoProcessedFilesCountSum ?? 0,
                PendingFilesCount = o.ProcessingStateInProgressFilesCountSum ?? 0,
                ProcessingFailedCount = o.ProcessingStateFailedCountSum ?? 0,
                ProcessingFailedRemediationCount = o.FailedRemediationFilesCountSum ?? 0,
                TotalFilesCount = o.TotalFilesCountSum ?? 0,
                ScanFilesDistribution = new()
                {
                    AudioVideoFilesCount = o.ScanFilesDistribution.AudioVideoFilesCountSum,
                    OpenSSlEncryptedFilesCount = o.ScanFilesDistribution.OpenSSlEncryptedFilesCountSum,
                    ArchivesFilesCount = o.ScanFilesDistribution.ArchivesFilesCountSum,
                    ApplicationFilesCount = o.ScanFilesDistribution.ApplicationFilesCountSum,
                    DocumentsEncryptedFilesCount = o.ScanFilesDistribution.DocumentsEncryptedFilesCountSum,
                    ExecutablesFilesCount = o.ScanFilesDistribution.ExecutablesFilesCountSum,
                    GraphicalFilesCount = o.ScanFilesDistribution.GraphicalFilesCountSum,
                    DocumentsFilesCount = o.ScanFilesDistribution.DocumentsFilesCountSum,
                    TextFilesCount = o.ScanFilesDistribution.TextFilesCountSum,
                    MailFilesCount = o.ScanFilesDistribution.MailFilesCountSum,
                    OtherFilesCount = o.ScanFilesDistribution.OtherFilesCountSum,
                    DiskImageFilesCount = o.ScanFilesDistribution.DiskImageFilesCountSum,
                    PdfFilesCount = o.ScanFilesDistribution.PdfFilesCountSum,
                },
                SkippedFilesScanCount = o.SkippedFilesScanCountSum ?? 0,
                InfectedFilesCount = o.ScanResultProcessInfoInfectedFilesCountSum ?? 0,
                FilesWithVulnerabilitiesCount = o.ScanResultProcessInfoFilesWithVulnerabilitiesCountSum ?? 0,
                FilesWithSensitiveDataCount = o.ScanResultProcessInfoFilesWithSensitiveDataCountSum ?? 0,
                FilesBlockedBySandboxCount = o.ScanResultFileScanInfoFilesBlockedBySandboxCountSum ?? 0,
                ScannedFilesCount = o.ScannedFilesCountSum ?? 0
            })
            .ToList();

        // Except uses default ordinal string equality and yields each missing id once; these
        // entries set only Id, so their counts are 0 and ScanFilesDistribution is null. For ids a,
        // b, b with a row only for a, the result holds a's sums followed by one empty entry for b.
        result.AddRange(scanIds
            .Except(result.Select(o => o.Id))
            .Select(id => new ScanStatisticsResult
            {
                Id = id
            }));

        return result;
    }

    public async Task<IEnumerable<SumDailyScanStatsDataProjection>> GetSumDailyScanStatsData(IEnumerable<string> scanIds, DateTime? minDate, DateTime? maxDate, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Passes a log template, the Manager logger name and Debug level along with the repository
        // call; the repository result is returned unchanged.
        return await TimeMeasure.Measure(
            new TemplateLog("({libraryName}) GetScanCacheData", LoggerName.Manager),
            async () =>
            {
                var result = await _dailyScanStatsRepository.GetSumDailyScanStatsDataProjection(scanIds, minDate, maxDate, cancellationToken);
                return result;
            },
            LogEventLevel.Debug);
    }
}
