/*
 * Reads, counts, updates and deletes file rows through one FilesDbContext, mostly as no-tracking
 * queries that load the scan result, its core engine information and the remediation actions
 * together. Listing comes in two forms: GetAllPagedFilteredAndSorted uses offset paging over IDs
 * and then loads full rows through FetchFilesWithIncludes, while the two async-enumerable methods
 * walk the table with a (DiscoveryStarted, Id) keyset cursor and yield one page at a time. Updates
 * and deletes run as set-based statements that take the tenant provider, and deletion loops in
 * batches whose size and pacing come from an AdaptivePageSizer. Statistics work is handed to the
 * injected projection helpers.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;
using Serilog;
using Serilog.Events;
using System.Linq.Expressions;
using jalridex.mdss.core.infrastructure;
using File = jalridex.mdss.database.common.File;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Repositories")]
public class FileRepository : IFileRepository
{
    /// <summary>
    /// Shared by every query here, so two calls on the same instance use the same context and must
    /// not overlap.
    /// </summary>
    private FilesDbContext _dbcontext;
    /// <summary>
    /// Builds the daily statistics for GetDailyScanStatsProjection.
    /// </summary>
    private IProjectionHelper<DailyScanStatsProjection> _dailyScanStatsProjectionHelper;
    /// <summary>
    /// Builds the remediation statistics for a start and stop time; see
    /// ComputeRemediationsStatisticsProjection.
    /// </summary>
    private IDateRangeProjectionHelper<RemediationsStatisticsProjection> _remediationsStatisticsProjectionHelper;
    /// <summary>
    /// Passed to the audited update and tenant delete calls; the read queries here do not use it.
    /// </summary>
    private ITenantProvider _tenantProvider;
    
    public FileRepository(FilesDbContext objectDbContext, IProjectionHelper<DailyScanStatsProjection> dailyScanStatsProjectionHelper, IDateRangeProjectionHelper<RemediationsStatisticsProjection> remediationsStatisticsProjectionHelper, ITenantProvider tenantProvider)
    {
        _dbcontext = objectDbContext;
        _dailyScanStatsProjectionHelper = dailyScanStatsProjectionHelper;
        _remediationsStatisticsProjectionHelper = remediationsStatisticsProjectionHelper;
        _tenantProvider = tenantProvider;
    }
    
    /// <summary>
    /// Get all files, use sorting id to order and get result in chunks
    /// </summary> 
    public async Task<IEnumerable<File>> GetAllPagedFilteredAndSorted(FileEnumerationFilter fileEnumerationFilter,
        bool includeFileVersions = false,
        CancellationToken cancellationToken = new CancellationToken())
    {
        return await TimeMeasure.Measure(new TemplateLog($"({{libraryName}}) FileRepository.GetAllPagedFilteredAndSorted startIndex: {fileEnumerationFilter.StartIndex}, count: {fileEnumerationFilter.Count}", LoggerName.WithLibName),
            async () =>
            {
                // The filter and sort only compose an IQueryable, so nothing reaches the database
                // in this step.
                var filterSort = await TimeMeasure.Measure(new TemplateLog($"({{libraryName}}) FileRepository.GetAllPagedFilteredAndSorted.QueryBuilding", LoggerName.WithLibName),
                    () =>
                    {
                        var query = _dbcontext.Files.AsNoTracking();
                        var filteredQuery = fileEnumerationFilter.CustomFileFilter.GetFilterDefinition(query);
                        var filteredQuerySorted = fileEnumerationFilter.CustomFileSort.GetSortDefinition(filteredQuery);
                        return Task.FromResult(filteredQuerySorted);
                    });

                // Offset paging over IDs alone keeps the Skip/Take query narrow; the includes are
                // loaded only for the IDs on the page.
                var idOrderList = await TimeMeasure.Measure(new TemplateLog($"({{libraryName}}) FileRepository.GetAllPagedFilteredAndSorted.QueryExecution startIndex: {fileEnumerationFilter.StartIndex}, count: {fileEnumerationFilter.Count}", LoggerName.WithLibName),
                    async () => await filterSort
                        .Select(f => f.Id)  // Select only IDs first (fast)
                        .Skip(fileEnumerationFilter.StartIndex)
                        .Take(fileEnumerationFilter.Count)
                        .ToListAsync(cancellationToken));

                // An empty page returns early, so no second query runs with an empty ID list.
                if (idOrderList.Count == 0)
                    return new List<File>();

                var fileObjects = await FetchFilesWithIncludes(idOrderList, includeFileVersions, cancellationToken);
                // Maps each ID to its position in the page, for example ["c","a","b"] gives c→0,
                // a→1, b→2, so the loaded rows come back as c, a, b whatever order the database
                // used.
                var idOrder = idOrderList.Select((id, index) => (id, index))
                    .ToDictionary(x => x.id, x => x.index);

                return fileObjects
                    .OrderBy(f => idOrder.GetValueOrDefault(f.Id, int.MaxValue))
                    .ToList();
            });
    }
    
    /// <summary>
    /// Fetches file entities with appropriate includes for the given IDs
    /// </summary>
    private async Task<List<File>> FetchFilesWithIncludes(
        List<string> fileIds,
        bool includeFileVersions,
        CancellationToken cancellationToken)
    {
        // Built before the query so the log text carries the number of IDs requested.
        var fetchQuery = new TemplateLog($"({{libraryName}}) FileRepository.FetchFilesWithIncludes count: {fileIds.Count}", LoggerName.WithLibName);
        
        // The Contains over the ID list becomes an IN-style filter; an ID with no row is left out
        // of the result.
        IQueryable<File> query = _dbcontext.Files
            .AsNoTracking()
            .Where(f => fileIds.Contains(f.Id))
            .Include(x => x.ScanResult)
            .Include(x => x.ScanResult!.CoreEnginesInformation)
            .Include(x => x.ObjectRemediationActions);
        
        // Versions are loaded only on request, because every include adds another query under
        // split mode.
        if (includeFileVersions)
        {
            query = query.Include(x => x.Versions);
        }
        
        // AsSplitQuery loads each included collection in its own query rather than one wide join.
        var files = await TimeMeasure.Measure(fetchQuery,
            async () => await query.AsSplitQuery().ToListAsync(cancellationToken));

        // Restores the caller's ID order, since the IN filter gives no order; any row whose ID is
        // not in the map would sort last under int.MaxValue.
        var idOrder = fileIds.Select((id, index) => (id, index)).ToDictionary(x => x.id, x => x.index);
        return files.OrderBy(f => idOrder.GetValueOrDefault(f.Id, int.MaxValue)).ToList();
    }

    /// <summary>
    /// Fetches files in pages of at most the filter's Count via keyset pagination (ASC DiscoveryStarted).
    /// Yields one page per iteration; streaming ends when a page is empty or contains fewer than Count items.
    /// Note: uses the custom file filter only (no custom sort).
    /// </summary>
    public async IAsyncEnumerable<IEnumerable<File>> GetPaginatedFilesIteration(
        FileEnumerationFilter fileEnumerationFilter,
        bool includeFileVersions = false,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Keyset cursor: each page starts strictly after the last (DiscoveryStarted, Id) pair seen,
        // so rows sharing a timestamp across a page boundary are still returned by the next page.
        DateTime? lastDiscoveryStarted = null;
        // The cursor starts unset, so the first pass has no lower bound.
        string? lastId = null;

        while (true)
        {
            // Checked once per page, so cancelling between pages stops before the next query.
            cancellationToken.ThrowIfCancellationRequested();

            // The query is rebuilt from the base set on each pass, so the cursor predicate is
            // applied once and not stacked across pages.
            var query = fileEnumerationFilter.CustomFileFilter.GetFilterDefinition(_dbcontext.Files.AsNoTracking());

            if (includeFileVersions)
                query = query.Include(x => x.Versions);
            
            // Example with Count 2 and rows (t1,"a"), (t1,"b"), (t1,"c"): page one is a and b, the
            // cursor becomes (t1,"b"), and this predicate then admits c through the
            // equal-timestamp branch.
            if (lastDiscoveryStarted.HasValue)
                query = query.Where(f => f.DiscoveryStarted > lastDiscoveryStarted.Value
                                         || (f.DiscoveryStarted == lastDiscoveryStarted.Value && string.Compare(f.Id, lastId) > 0));

            // The ORDER BY DiscoveryStarted, Id must match the cursor comparison; otherwise rows
            // could be skipped or repeated between pages.
            var page = await query.OrderBy(f => f.DiscoveryStarted).ThenBy(f => f.Id).Take(fileEnumerationFilter.Count)
                .Include(x => x.ScanResult)
                .Include(x => x.ScanResult!.CoreEnginesInformation)
                .Include(x => x.ObjectRemediationActions)
                .AsSplitQuery()
                .ToListAsync(cancellationToken);
            // An empty page happens when the previous page was exactly Count rows long and nothing
            // follows it.
            if (page.Count == 0)
                yield break;

            // The cursor comes from the last row of the ordered page, so it is the largest
            // (DiscoveryStarted, Id) pair seen so far.
            lastDiscoveryStarted = page.Last().DiscoveryStarted;
            lastId = page.Last().Id;

            yield return page;

            // A short page means the filter has no rows left, which saves one more empty query.
            if (page.Count < fileEnumerationFilter.Count)
                yield break;
        }
    }

    /// <summary>
    /// Get last file by id
    ///</summary>
    public async Task<File> GetById(string id, CancellationToken cancellationToken = new CancellationToken())
    {
        // Ordering by Id descending before FirstOrDefault picks the highest Id among matches; with
        // no match the result is null.
        return await _dbcontext.Files
            .AsNoTracking()
            .Include(x => x.ScanResult)
            .Include(x => x.ScanResult!.CoreEnginesInformation)
            .Include(x => x.ObjectRemediationActions)
            .AsSplitQuery()
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(f => Equals(id, f.Id), cancellationToken);
    }    
    
    /// <summary>
    /// Like GetById, but also loads Versions and the scan result of each version.
    /// </summary>
    public async Task<File> GetByIdWithFileVersions(string id, CancellationToken cancellationToken = new CancellationToken())
    {
        return await _dbcontext.Files
            .AsNoTracking()
            .Include(x => x.ScanResult)
            .Include(x => x.ScanResult!.CoreEnginesInformation)
            .Include(x => x.ObjectRemediationActions)
            .Include(x => x.Versions)              
            .ThenInclude(x => x.ScanResult)
            .AsSplitQuery()
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(f => Equals(id, f.Id), cancellationToken);
    }
    
    /// <summary>
    /// Get available files by their object identity id
    /// </summary>
    public async Task<IEnumerable<File>> GetAllbyObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = new CancellationToken())
    {
        // Only rows in the Available state count, and no related entities are loaded.
        return await _dbcontext.Files
            .AsNoTracking()
            .Where(f  => f.ProcessingState == ProcessingState.Available && f.ObjectIdentityId == objectIdentityId)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// Get last file
    /// </summary>
    public async Task<File> GetByPathAndHash(string filePath, string hash, CancellationToken cancellationToken = new CancellationToken())
    {
        // When several rows share path and hash, the one with the greatest Id wins, compared as
        // strings, so "9" ranks above "10".
        return await _dbcontext.Files
            .AsNoTracking()
            .Include(x => x.ScanResult)
            .Include(x => x.ScanResult!.CoreEnginesInformation)
            .Include(x => x.ObjectRemediationActions)
            .AsSplitQuery()
            .Where(f => Equals(f.Path, filePath) && Equals(f.Hash, hash))
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }
    
    /// <summary>
    /// Get last file by its scanId, path, and hash
    /// </summary>
    public async Task<File> GetByScanIdAndPathAndHash(string scanId, string filePath, string hash, CancellationToken cancellationToken = new CancellationToken())
    {
        // Query scanId first as it has the dedicated index
        return await _dbcontext.Files
            .AsNoTracking()
            .Include(x => x.ScanResult)
            .Include(x => x.ScanResult!.CoreEnginesInformation)
            .Include(x => x.ObjectRemediationActions)
            .AsSplitQuery()
            .Where(f => Equals(f.ScanId, scanId) && Equals(f.Path, filePath) && Equals(f.Hash, hash))
            .OrderByDescending(o => o.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// Adds file
    /// </summary>      
    public Task AddFile(File file, CancellationToken cancellationToken = new CancellationToken())
    {
        // Add starts tracking the entity; SaveChangesAsync then writes it along with any other
        // pending changes in this context.
        _dbcontext.Files.Add(file);
        return _dbcontext.SaveChangesAsync(cancellationToken);
    }
    
    /// <summary>
    /// Update file, has to be used instead of save
    /// </summary>
    public async Task<bool> Update(string objectId, Expression<Func<SetPropertyCalls<File>, SetPropertyCalls<File>>> updateDefinition, CancellationToken cancellationToken = new CancellationToken())
    {
        // Runs as a single statement filtered by Id, so no entity is loaded first and the result
        // is only the affected row count.
        var updatedRows = await _dbcontext.Files
            .Where(o => o.Id == objectId)
            .ExecuteAuditedUpdateAsync(updateDefinition, _tenantProvider, cancellationToken);
        
        // False when no row has this Id.
        return updatedRows > 0;
    }
    
    /// <summary>
    /// Checks if files exist for object identity id
    /// </summary>
    public Task<bool> AnyFilesByObjectIdentityId(string objectIdentityId, CancellationToken cancellationToken = new CancellationToken())
    {
        // The compiled delegate does not take the cancellation token, so this call cannot be
        // cancelled through it.
        return AnyFilesByObjectIdentityIdCompiled.Invoke(_dbcontext, objectIdentityId);
    }

    /// <summary>
    /// Static, so the LINQ is translated once and shared by all instances; each call passes in its
    /// own context.
    /// </summary>
    private static readonly Func<FilesDbContext, string, Task<bool>> AnyFilesByObjectIdentityIdCompiled = EF.CompileAsyncQuery((FilesDbContext context, string objectIdentityId) =>
        context.Files.Any(f => f.ObjectIdentityId == objectIdentityId));

    /// <summary>
    /// Gets file by scan id and object identity id.
    /// </summary>
    public async Task<File> GetFileByScanIdAndObjectIdentityId(string scanId, string objectIdentityId, CancellationToken cancellationToken = new CancellationToken())
    {
        // Ascending Id order picks the lowest Id among matches, the opposite of
        // GetLastFileByObjectIdentityIdAndScanId below.
        return await _dbcontext.Files
            .AsNoTracking()
            .OrderBy(f => f.Id)
            .FirstOrDefaultAsync(f => f.ScanId == scanId && f.ObjectIdentityId == objectIdentityId, cancellationToken);
    }
    
    /// <summary>
    /// Get last file by object identity id and scan id
    /// </summary>
    public async Task<File> GetLastFileByObjectIdentityIdAndScanId(string objectIdentityId, string scanId, CancellationToken cancellationToken = new CancellationToken())
    {
        // Descending string order on Id picks the greatest Id for the identity and scan pair, or
        // null.
        return await _dbcontext.Files
            .AsNoTracking()
            .Where(f => f.ObjectIdentityId == objectIdentityId && f.ScanId == scanId)
            .OrderByDescending(f => f.Id)
            .FirstOrDefaultAsync(cancellationToken);
    }

    /// <summary>
    /// True while at least one file of the scan is still Pending.
    /// </summary>
    public Task<bool> AnyPendingFiles(string scanId, CancellationToken cancellationToken = new CancellationToken())
    {
        return AnyPendingFilesCompiled.Invoke(_dbcontext, scanId);
    }

    /// <summary>
    /// Same compiled-query pattern as AnyFilesByObjectIdentityIdCompiled, filtered on scan and
    /// Pending state.
    /// </summary>
    private static readonly Func<FilesDbContext, string, Task<bool>> AnyPendingFilesCompiled = EF.CompileAsyncQuery((FilesDbContext context, string scanId) => context.Files.Any(f => f.ScanId == scanId && f.ProcessingState == ProcessingState.Pending));

    /// <summary>
    /// Counts by filter definition
    /// </summary>
    public Task<long> GetTotalFilesCount(CustomFileFilter customFileFilter, bool includeFileVersions, CancellationToken cancellationToken = default)
    {
        // The constant OrderBy gives the later Take an ordering without sorting by any column.
        IQueryable<File> baseQuery = _dbcontext.Files.AsNoTracking().OrderBy(f => 0);
        
        if (includeFileVersions)
        {
            baseQuery = baseQuery.Include(x => x.Versions).ThenInclude(x => x.ScanResult);
        }
        // Take(10001) caps the count, so 10001 means at least that many and any exact total above
        // it is not computed.
        return customFileFilter.GetFilterDefinition(baseQuery).Take(10001).LongCountAsync(cancellationToken);
    }
    
    /// <summary>
    /// Counts files by their scanId
    /// </summary>
    public Task<long> GetTotalFilesCountByScanId(string scanId, CancellationToken cancellationToken = new CancellationToken())
    {
        // An exact, uncapped count of every row in the scan, whatever its state.
        return _dbcontext.Files.AsNoTracking().Where(f => f.ScanId == scanId).LongCountAsync(cancellationToken);
    }

    /// <summary>
    /// Keyset pages over failed-remediation files of one scan, ordered by DiscoveryStarted, with
    /// the same (DiscoveryStarted, Id) cursor as GetPaginatedFilesIteration.
    /// </summary>
    public async IAsyncEnumerable<IEnumerable<File>> GetFailedFilesPaginatedForReprocess(
        string scanId,
        int pageSize = 1000,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Same cursor pair as GetPaginatedFilesIteration, starting unset.
        DateTime? lastDiscovery = null;
        string? lastFileId = null;

        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Files with a ProcessingRetryCount of 3 or more are left out, and a null count is
            // treated as not yet retried.
            IQueryable<File> query = _dbcontext.Files
                .AsNoTracking()
                .Where(f => f.ScanId == scanId
                            && f.ProcessingState == ProcessingState.FailedRemediation
                            && (f.ProcessingRetryCount == null || f.ProcessingRetryCount < 3));

            // Example: after a page ending at (t5,"k"), the next page holds rows later than t5,
            // plus rows at t5 whose Id sorts after "k".
            if (lastDiscovery.HasValue)
                query = query.Where(f => f.DiscoveryStarted > lastDiscovery.Value
                                         || (f.DiscoveryStarted == lastDiscovery.Value && string.Compare(f.Id, lastFileId) > 0));

            var pageResult = await query
                .OrderBy(f => f.DiscoveryStarted)
                .ThenBy(f => f.Id)
                .Take(pageSize)
                .Include(x => x.ScanResult)
                .Include(x => x.ScanResult!.CoreEnginesInformation)
                .Include(x => x.ObjectRemediationActions)
                .AsSplitQuery()
                .ToListAsync(cancellationToken);

            // Also ends the stream when the previous page was exactly pageSize rows long.
            if (pageResult.Count == 0)
                yield break;

            var last = pageResult.Last();
            lastDiscovery = last.DiscoveryStarted;
            lastFileId = last.Id;

            yield return pageResult;

            // A page shorter than pageSize means the filter has no rows left.
            if (pageResult.Count < pageSize)
                yield break;
        }
    }
    
    /// <summary>
    /// Converts the Unix-second bounds of a snapshot to UTC DateTimes and passes the build to the
    /// remediation projection helper.
    /// </summary>
    public async Task<RemediationsStatisticsProjection> ComputeRemediationsStatisticsProjection(string scanId, string snapshotId, long snapshotStartTimestamp, long snapshotStopTimestamp, CancellationToken cancellationToken)
    {
        var templateLog = new TemplateLog($"({{libraryName}}) FileRepository.ComputeRemediationsStatisticsProjection for scanId: {scanId}, snapshotId: {snapshotId}", LoggerName.WithLibName);

        // Convert unix timestamps to DateTime
        var startTimeStamp = DateTimeOffset.FromUnixTimeSeconds(snapshotStartTimestamp).UtcDateTime;
        // A stop timestamp of 0 means the snapshot is still open, so the current UTC time becomes
        // the upper bound.
        var stopTimeStamp = snapshotStopTimestamp == 0
            ? DateTime.UtcNow
            : DateTimeOffset.FromUnixTimeSeconds(snapshotStopTimestamp).UtcDateTime;

        return await TimeMeasure.Measure(templateLog,
            async () =>
            {
                return await _remediationsStatisticsProjectionHelper.BuildProjection(scanId, startTimeStamp, stopTimeStamp, snapshotId, cancellationToken);
            });
    }
    /// <summary>
    /// Counts files of the scan with at least one Applied remediation action, leaving out any whose
    /// state is FailedRemediation.
    /// </summary>
    public async Task<long> GetRemediatedFiles(string scanId, CancellationToken cancellationToken)
    {
        return await _dbcontext.Files
            .AsNoTracking()
            .LongCountAsync(file => file.ScanId == scanId && 
                                    file.ObjectRemediationActions.Any(o => o.ObjectActionState == ObjectActionState.Applied) && 
                                    file.ProcessingState != ProcessingState.FailedRemediation, 
                cancellationToken);
    }
    
    /// <summary>
    /// Gets daily scan statistics projection including status totals and actions metrics
    /// </summary>
    public async Task<DailyScanStatsProjection> GetDailyScanStatsProjection(string scanId, DateTime minDate, CancellationToken cancellationToken = default)
    {
        // minDate is passed to the daily projection helper as is; it appears in the log only as a
        // date.
        return await TimeMeasure.Measure(new TemplateLog($"({{libraryName}}) FileRepository.GetDailyScanStatsProjection for scanId: {scanId}, date: {minDate:yyyy-MM-dd}", LoggerName.WithLibName),
            async () =>
            {
                return await _dailyScanStatsProjectionHelper.BuildProjection(scanId, minDate, cancellationToken);
            });
    }

    /// <summary>
    /// Deletes files by custom filter
    /// </summary>
    public async Task<bool> DeletePaginated(Expression<Func<File, bool>> filterDefinition, string scanId, int pageSize = 1000, CancellationToken cancellationToken = default)
    {
        // Running total across batches; the return value depends on it when a batch deletes
        // nothing.
        long totalDeletedCount = 0;
        // The sizer supplies the batch size and returns a delay after each batch; the constructor
        // numbers are its own settings.
        var sizer = new AdaptivePageSizer(pageSize, 200, pageSize + 40000, 2000, 5000);
        // Read from the sizer before each batch, so the loop condition compares against the size
        // that batch actually used.
        int currentPageSize;
        int deletedCount;

        do
        {
            // Checked between batches; a batch that has already started still runs to the end.
            cancellationToken.ThrowIfCancellationRequested();

            currentPageSize = sizer.CurrentPageSize;

            var stopwatch = Stopwatch.StartNew();
            // Each batch removes at most currentPageSize matching rows through the tenant delete,
            // with no entities loaded.
            deletedCount = await _dbcontext.Files
                .Where(filterDefinition)
                .OrderBy(f => 0)
                .Take(currentPageSize)
                .ExecuteTenantDeleteAsync(_tenantProvider, cancellationToken);
            // The elapsed time of the batch is reported to the sizer with its row count.
            stopwatch.Stop();

            // The delay is awaited before the next batch, and the cancellation token can end the
            // wait early.
            var delay = sizer.RecordBatchResult(deletedCount, stopwatch.ElapsedMilliseconds);
            if (delay > TimeSpan.Zero)
            {
                await Task.Delay(delay, cancellationToken);
            }

            // Reached when the previous batch was exactly full and nothing remains, or when
            // nothing matched at all; only the second case returns false.
            if (deletedCount == 0)
            {
                // there may have files been deleted
                sizer.LogSummary();
                Log.Information("No files were cleaned up for scan {ScanId}. Total deleted: {TotalDeletedCount}", scanId, totalDeletedCount);
                return totalDeletedCount > 0;
            }

            // Example with page size 1000 held steady and 2500 rows: batches of 1000, 1000 and
            // 500, and the short batch ends the loop.
            totalDeletedCount += deletedCount;

            // if deleted less than requested we are done
        } while (deletedCount >= currentPageSize);

        // Reached only after a short non-empty batch, so at least one row was deleted.
        sizer.LogSummary();
        Log.Information("Cleaned up files for scan {ScanId}. Total deleted count: {TotalDeletedCount}", scanId, totalDeletedCount);

        return true;
    }

    /// <summary>
    /// Drops table partitions older than the specified date
    /// </summary>
    /// <param name="olderThanDate">The cutoff date. Partitions with dates older than this will be dropped.</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>Number of partitions dropped</returns>
    public async Task<int> DropEmptyOldPartitions(DateTime olderThanDate, CancellationToken cancellationToken = default)
    {
        // A new transaction object is made per call, and it runs against this repository's
        // context.
        var transaction = new FilesDropPartitionTransaction();
        var result = await transaction.DropPartition(_dbcontext, olderThanDate, cancellationToken);
        return result;
    }
    
    /// <summary>
    /// Update an existing file progress upload if has less than 100
    /// </summary>      
    public async Task<bool> UpdateProgressUploadIfLessThan100(string fileId,
        short progressValue,
        CancellationToken cancellationToken = new CancellationToken())
    {
        // Sets ProgressUpload through the audited update, only while the stored value is below 100.
        var updatedRows = await _dbcontext.Files
            .Where(o => o.Id == fileId && o.ProgressUpload < 100)
            .ExecuteAuditedUpdateAsync(p => p.SetProperty(o => o.ProgressUpload, progressValue), _tenantProvider, cancellationToken);

        // False when the Id is missing or ProgressUpload is already 100 or more, so the stored
        // value is left unchanged.
        return updatedRows > 0;
    }
}
