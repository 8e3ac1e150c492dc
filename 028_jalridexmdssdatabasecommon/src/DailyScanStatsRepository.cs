/*
 * Reads, stores and sums per-day scan statistics rows through one injected FilesDbContext and
 * tenant provider. Plain reads run without change tracking. Add goes through the change tracker
 * and saves at once. Update and Delete run as set-based statements through
 * ExecuteAuditedUpdateAsync and ExecuteTenantDeleteAsync, which both receive the tenant provider.
 * GetSumDailyScanStatsDataProjection filters rows by scan ids and an optional inclusive date
 * range, then groups them by scan id so the database returns one summed projection per scan. Every
 * write method reports success as whether at least one row was affected.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using System.Linq.Expressions;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public sealed class DailyScanStatsRepository : IDailyScanStatsRepository
{
    /// <summary>
    /// Shared by every method. Add relies on its change tracker, while the update and delete paths
    /// send statements straight to the database.
    /// </summary>
    private readonly FilesDbContext _objectsDbContext;
    /// <summary>
    /// Only the update and delete paths receive it; the read and sum queries here do not pass it
    /// anywhere.
    /// </summary>
    private readonly ITenantProvider _tenantProvider;

    public DailyScanStatsRepository(FilesDbContext objectsDbContext, ITenantProvider tenantProvider)
    {
        _objectsDbContext = objectsDbContext;
        _tenantProvider = tenantProvider;
    }

    /// <summary>
    /// The rows are materialized into a list, so no rows gives an empty list rather than null.
    /// </summary>
    public async Task<IEnumerable<DailyScanStats>> GetAllByScanId(string scanId,
        CancellationToken cancellationToken = default)
    {
        return await _objectsDbContext.DailyScanStats.AsNoTracking()
            .Where(s => object.Equals(s.ScanId, scanId))
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// EF Core translates Contains over the id collection into a database-side membership test, so
    /// an empty collection matches nothing and returns an empty list.
    /// </summary>
    public async Task<IEnumerable<DailyScanStats>> GetAllByScanId(IEnumerable<string> scanIds,
        CancellationToken cancellationToken = default)
    {
        return await _objectsDbContext.DailyScanStats.AsNoTracking()
            .Where(s => scanIds.Contains(s.ScanId))
            .ToListAsync(cancellationToken);
    }


    public async Task<bool> Add(IEnumerable<DailyScanStats> dailyScanCaches, CancellationToken cancellationToken = default)
    {
        // The entities are only tracked here. Nothing is written until the SaveChangesAsync call
        // that follows. They are detached after the save, so that a rebuilt row stored again under
        // the same id (Delete, then Add) can be tracked in this shared context.
        _objectsDbContext.DailyScanStats.AddRange(dailyScanCaches);
        // SaveChangesAsync counts every pending change in the shared context, not only these rows.
        // An empty input can therefore still return true if other changes were already pending.
        var saved = (await _objectsDbContext.SaveChangesAsync(cancellationToken)) > 0;
        foreach (var dailyScanCache in dailyScanCaches)
        {
            _objectsDbContext.Entry(dailyScanCache).State = EntityState.Detached;
        }
        return saved;
    }

    /// <summary>
    /// Changes at most the row whose Id matches, without loading it. The definition is a
    /// SetPropertyCalls chain of the shape EF Core's ExecuteUpdate takes, such as s =&gt;
    /// s.SetProperty(x =&gt; x.TotalFilesCount, 5). An unknown id affects zero rows and returns
    /// false.
    /// </summary>
    public async Task<bool> Update(string dailyScanCacheId,
        Expression<Func<SetPropertyCalls<DailyScanStats>, SetPropertyCalls<DailyScanStats>>> updateDefinition,
        CancellationToken cancellationToken = default)
    {
        return await _objectsDbContext.DailyScanStats.Where(s => s.Id == dailyScanCacheId)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken) > 0;
    }

    /// <summary>
    /// The filter expression must be translatable to SQL, because it becomes the WHERE clause of
    /// the delete. A filter matching no rows returns false.
    /// </summary>
    public async Task<bool> Delete(Expression<Func<DailyScanStats, bool>> filterDefinition,
        CancellationToken cancellationToken = default)
    {
        return await _objectsDbContext.DailyScanStats
            .Where(filterDefinition)
            .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken) > 0;
    }

    public async Task<IEnumerable<SumDailyScanStatsDataProjection>> GetSumDailyScanStatsDataProjection(
        IEnumerable<string> scanIds, DateTime? minDate, DateTime? maxDate,
        CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws OperationCanceledException here, before any
        // query is built or sent.
        cancellationToken.ThrowIfCancellationRequested();

        // No AsNoTracking is needed, since the final Select projects into a non-entity type, which
        // EF Core does not track.
        var query = _objectsDbContext.DailyScanStats.AsQueryable();

        query = query.Where(o => scanIds.Contains(o.ScanId));
        // Both bounds are inclusive and each is applied only when supplied. With minDate and
        // maxDate equal, only rows whose Date equals that exact value are summed.
        if (minDate.HasValue)
        {
            query = query.Where(o => o.Date >= minDate);
        }

        if (maxDate.HasValue)
        {
            query = query.Where(o => o.Date <= maxDate);
        }

        // Grouping and every Sum run in a single GROUP BY query on the database. A scan id with no
        // rows in the range forms no group, so it is missing from the result rather than reported
        // with zero sums. For example, three rows for one scan with TotalFilesCount values 2, 3
        // and 5 produce one projection with TotalFilesCountSum 10. A new statistics column is only
        // summed once a matching Sum is added to this projection.
        return await query.GroupBy(o => o.ScanId)
            .Select(group => new SumDailyScanStatsDataProjection
            {
                ScanId = group.Key,

                ScanResultProcessInfoAllowedFilesSizeSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultProcessInfoAllowedFilesSize),
                ScanResultProcessInfoAllowedFilesCountSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultProcessInfoAllowedFilesCount),

                ScanResultProcessInfoBlockedFilesSizeSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultProcessInfoBlockedFilesSize),
                ScanResultProcessInfoBlockedFilesCountSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultProcessInfoBlockedFilesCount),

                ScanResultProcessInfoProcessedFilesSizeSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultProcessInfoProcessedFilesSize),
                ScanResultProcessInfoProcessedFilesCountSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultProcessInfoProcessedFilesCount),

                ProcessingStateCanceledSizeSum =
                    group.Sum(dailyScanStats => dailyScanStats.ProcessingStateCanceledSize),
                ProcessingStateCanceledCountSum =
                    group.Sum(dailyScanStats => dailyScanStats.ProcessingStateCanceledCount),

                ScanResultProcessInfoFilesWithSensitiveDataCountSum =
                    group.Sum(dailyScanStats => dailyScanStats.ScanResultProcessInfoFilesWithSensitiveDataCount),
                ScanResultProcessInfoInfectedFilesCountSum =
                    group.Sum(scanCache =>
                        scanCache.ScanResultProcessInfoInfectedFilesCount),
                ScanResultProcessInfoFilesWithVulnerabilitiesCountSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultProcessInfoFilesWithVulnerabilitiesCount),
                ScanResultFileScanInfoFilesBlockedBySandboxCountSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ScanResultFileScanInfoFilesBlockedBySandboxCount),

                ScanFilesDistribution = new ScanFilesDistributionSum
                {
                    ArchivesFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.ArchivesFilesCount),
                    ApplicationFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.ApplicationFilesCount),
                    DocumentsFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.DocumentsFilesCount),
                    DocumentsEncryptedFilesCountSum = group.Sum(dailyScanStats =>
                        dailyScanStats.DocumentsEncryptedFilesCount),
                    ExecutablesFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.ExecutablesFilesCount),
                    GraphicalFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.GraphicalFilesCount),
                    DiskImageFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.DiskImageFilesCount),
                    AudioVideoFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.AudioVideoFilesCount),
                    OpenSSlEncryptedFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.OpenSSlEncryptedFilesCount),
                    PdfFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.PdfFilesCount),
                    TextFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.TextFilesCount),
                    MailFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.MailFilesCount),
                    OtherFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.OtherFilesCount)
                },
                 
                SkippedFilesScanCountSum = group.Sum(dailyScanStats => dailyScanStats.SkippedFilesScanCount),
                ScannedFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.ScannedFilesCount),
                TotalFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.TotalFilesCount),
                TotalFilesSizeSum = group.Sum(dailyScanStats => dailyScanStats.TotalFilesSize),

                ProcessingStateFailedCountSum = group.Sum(dailyScanStats => dailyScanStats.ProcessingStateFailedCount),
                ProcessingStateFailedSizeSum = group.Sum(dailyScanStats => dailyScanStats.ProcessingStateFailedSize),
                SanitizedFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.SanitizedFilesCount),
                FailedSanitizedFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.FailedSanitizedFilesCount),
                FailedRemediationFilesCountSum = group.Sum(dailyScanStats =>
                    dailyScanStats.FailedRemediationFilesCount),
                RemediatedFilesCountSum = group.Sum(dailyScanStats => dailyScanStats.RemediatedFilesCount),

                ProcessingStateInProgressFilesCountSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ProcessingStateInProgressFilesCount),
                ProcessingStateInProgressFilesSizeSum = group.Sum(dailyScanStats =>
                    dailyScanStats.ProcessingStateInProgressFilesSize)
            }).ToListAsync(cancellationToken);
    }
}
