/*
 * Keeps one summary document per scan in the "scan_caches" collection, keyed by ScanId, and can
 * rebuild that summary from the scan's documents in the "files" collection. Lookup, upsert and
 * delete all filter on ScanId, so the scan id is the only key callers use. Compute only returns a
 * freshly aggregated summary and writes nothing; storing it takes a separate Upsert call.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;
using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.data.layer;

public sealed class ScanCacheProvider : IScanCacheProvider {
    private readonly IDatabase _database;

    public ScanCacheProvider(IDatabase database) {
        // A null database is rejected at construction, so later calls never check it.
        _database = database ?? throw new ArgumentNullException(nameof(database));
    }

    public Task<ScanCache?> GetByScanId(string scanId, CancellationToken cancellationToken = default) {
        var filter = Builders<ScanCache>.Filter.Eq(o => o.ScanId, scanId);
        return _database.GetOneByFilter(filter, "scan_caches", cancellationToken: cancellationToken);
    }

    public Task<bool> Upsert(ScanCache scanCache, CancellationToken cancellationToken = default) {
        // The filter matches on the ScanId of the object passed in, so the stored entry for that
        // scan is the target of the upsert.
        var filter = Builders<ScanCache>.Filter.Eq(o => o.ScanId, scanCache.ScanId);
        return _database.UpsertOne(filter, scanCache, "scan_caches", cancellationToken);
    }

    public Task<DbDeleteResult> DeleteByScanIds(IEnumerable<string> scanIds, CancellationToken cancellationToken = default) {
        // Uses MongoDB's $in, so an empty id list matches and deletes nothing.
        var filter = Builders<ScanCache>.Filter.In(o => o.ScanId, scanIds);
        return _database.DeleteAll(filter, "scan_caches", cancellationToken);
    }
    
    /// <summary>
    /// Files whose ProcessInfo.Result is neither string are left out of all three result counts.
    /// </summary>
    private const string AllowedScanResult = "Allowed";
    private const string BlockedScanResult = "Blocked";
    public Task<ScanCache?> Compute(string scanId, CancellationToken cancellationToken = default) {
        // Matching one ScanId and grouping by it yields at most one group, so FirstOrDefaultAsync
        // gives that summary, or null when the scan has no files. Example: sizes 10 and 20
        // Available, 30 Failed gives AvailableCount 2, AvailableSize 30, FailedCount 1, FailedSize
        // 30, TotalFilesCount 3, TotalFilesSize 60.
        return _database.Aggregate<File>(new AggregateOptions(), "files", cancellationToken)
            .Match(Builders<File>.Filter.Eq(file => file.ScanId, scanId))
            .Group(o => o.ScanId, g => new ScanCache {
                ScanId = g.Key,
                ProcessingStateInProgressFilesCount = g.Count(file => file.ProcessingState == ProcessingState.InProgress),
                ProcessingStateInProgressFilesSize = g.Sum(file => file.ProcessingState == ProcessingState.InProgress ? file.Size : 0),
                ProcessingStateFailedCount = g.Count(file => file.ProcessingState == ProcessingState.Failed),
                ProcessingStateFailedSize = g.Sum(file => file.ProcessingState == ProcessingState.Failed ? file.Size : 0),
                ProcessingStateCanceledCount = g.Count(file => file.ProcessingState == ProcessingState.Canceled),
                ProcessingStateCanceledSize = g.Sum(file => file.ProcessingState == ProcessingState.Canceled ? file.Size : 0),
                ProcessingStateAvailableCount = g.Count(file => file.ProcessingState == ProcessingState.Available),
                ProcessingStateAvailableSize = g.Sum(file => file.ProcessingState == ProcessingState.Available ? file.Size : 0),
                ScanResultProcessInfoAllowedFilesCount = g.Count(file => file.ScanResult.ProcessInfo.Result == AllowedScanResult),
                ScanResultProcessInfoBlockedFilesCount = g.Count(file => file.ScanResult.ProcessInfo.Result == BlockedScanResult),
                ScanResultProcessInfoProcessedFilesCount = g.Count(file => file.ScanResult.ProcessInfo.Result == AllowedScanResult || file.ScanResult.ProcessInfo.Result == BlockedScanResult),
                ScanResultDlpFilesCount = g.Count(file => file.ScanResult.DlpInfo!.Verdict == 1 || file.ScanResult.DlpInfo!.Verdict == 2),
                ScanResultVulnerabilityInfoFilesCount = g.Count(file => file.ScanResult.VulnerabilityInfo.VulnerabilityInfoResult.DetectedProduct.HasVulnerability == true),
                TotalFilesCount = g.Sum(_ => 1),
                TotalFilesSize = g.Sum(file => file.Size)
            }).FirstOrDefaultAsync(cancellationToken);
    }
}
