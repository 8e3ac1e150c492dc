/*
 * Serves and maintains scan caches, backed by a scan cache provider and a scan provider. Reads
 * first load the scan by id. For completed or cancelled instant and scheduled scans, a stored
 * cache is reused when it has data; otherwise a new one is computed and upserted. Any other scan
 * gets a freshly computed cache that is never stored. Set uses the same create path, and deletion
 * is passed to the provider by scan ids.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

public sealed class ScanCacheManager : IScanCacheManager
{
    private readonly IScanCacheProvider _scanCacheProvider;
    private readonly IScanProvider _scanProvider;

    public ScanCacheManager(IScanCacheProvider scanCacheProvider, IScanProvider scanProvider)
    {
        _scanCacheProvider = scanCacheProvider ?? throw new ArgumentNullException(nameof(scanCacheProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
    }

    /// <summary>
    /// Loads each id's cache through Get, passing a throttle limit of 5, and then drops nulls.
    /// Missing scans and failed computations are left out, so the result can be shorter than
    /// scanIds.
    /// </summary>
    public async Task<IEnumerable<ScanCache?>> GetAll(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scanCaches = await scanIds.WhenAllThrottled(scanId => Get(scanId, cancellationToken), 5, cancellationToken).ConfigureAwait(false);

        return scanCaches.Where(o => o != null);
    }

    public async Task<bool> Set(Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only finished or aborted instant and scheduled scans keep a stored cache; for others nothing is
        // written and false is returned.
        if (ShouldHaveCache(scan) == false)
        {
            return false;
        }

        await Create(scan.Id, cancellationToken).ConfigureAwait(false);

        return true;
    }

    public async Task<bool> DeleteByScanIds(IEnumerable<string> scanIds, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // No need to check if there are scan cache that has scan id, even when there was no scan cache
        // it will still return as success
        var deleteResult = await _scanCacheProvider.DeleteByScanIds(scanIds, cancellationToken).ConfigureAwait(false);

        // A null provider result is the only case reported as a failure.
        if (deleteResult == null)
        {
            return false;
        }

        if (deleteResult.DeletedCount > 0)
        {
            ServiceLogger.Log(LoggerName.Mdcs, $"Cleaned up {deleteResult.DeletedCount} scan caches.", LogLevel.Info);
        }

        return true;
    }

    /// <summary>
    /// Example: a Completed scan of some other ScanType gets a cache computed on the fly that is
    /// not saved, while a Completed Instant scan goes through Create and can be stored.
    /// </summary>
    private async Task<ScanCache?> Get(string scanId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var scan = await _scanProvider.GetById(scanId, cancellationToken).ConfigureAwait(false);
        if (scan == null)
        {
            return null;
        }

        if (ShouldHaveCache(scan) == false)
        {
            return await _scanCacheProvider.Compute(scanId, cancellationToken).ConfigureAwait(false);
        }

        return await Create(scanId, cancellationToken).ConfigureAwait(false);
    }

    private async Task<ScanCache?> Create(string scanId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var existingScanCache = await _scanCacheProvider.GetByScanId(scanId, cancellationToken).ConfigureAwait(false);
        // A stored cache is reused only when HasData returns true; a missing or empty one is
        // recomputed.
        if (existingScanCache?.HasData() == true)
        {
            return existingScanCache;
        }

        var computedScanCache = await _scanCacheProvider.Compute(scanId, cancellationToken).ConfigureAwait(false);
        if (computedScanCache == null)
        {
            return null;
        }

        // Copies over the existing record's Id, or null when there is none, before the computed
        // cache is upserted.
        computedScanCache.Id = existingScanCache?.Id;

        await _scanCacheProvider.Upsert(computedScanCache, cancellationToken).ConfigureAwait(false);

        ServiceLogger.Log(LoggerName.Mdcs, $"Inserted or Updated Scan Cache for scanId: {scanId}", LogLevel.Info);

        return computedScanCache;
    }

    private static bool ShouldHaveCache(Scan scan)
    {
        // Both conditions must hold: Cancelled with Scheduled qualifies, while Completed with any
        // other ScanType does not.
        return scan.ScanningState is ScanningState.Completed or ScanningState.Cancelled
            && scan.ScanType is ScanType.Instant or ScanType.Scheduled;
    }
}
