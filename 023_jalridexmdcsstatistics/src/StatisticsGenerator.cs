using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.optel;
using Serilog;
using System.Diagnostics;

namespace jalridex.mdcs.statistics;

/// <summary>
/// Only one generation per scan runs at a time across instances, through a cache key set only if
/// absent. The key expires after LockExpiration, so a crashed holder blocks the scan for at most 10
/// minutes.
/// </summary>
public sealed class StatisticsGenerator : IStatisticsGenerator
{
    private const string LockKeyPrefix = "StatisticsGenerator";

    /// <summary>
    /// Maximum time the lock should persist. Should be longer than expected generation time (mostly on-prem)
    /// so that the lock is eventually freed if a pod crashes.
    /// </summary>
    private static readonly TimeSpan LockExpiration = TimeSpan.FromMinutes(10);

    private readonly IScanStatsManager _scanCacheManager;
    private readonly ITraceService _traceService;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public StatisticsGenerator(IScanStatsManager scanStatsManager, ITraceService traceService,
        ICacheServiceFactory cacheServiceFactory)
    {
        _scanCacheManager = scanStatsManager ?? throw new ArgumentNullException(nameof(scanStatsManager));
        _traceService = traceService ?? throw new ArgumentNullException(nameof(traceService));
        _cacheServiceFactory = cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory));
    }

    /// <summary>
    /// Acquire and release must build the same key from the same inputs. With multi-tenancy on and
    /// tenant "t1", scan "s1" gives "StatisticsGenerator-t1-s1:lock"; otherwise
    /// "StatisticsGenerator-s1:lock".
    /// </summary>
    private static string GetLockKey(string scanId, string tenantId)
    {
        return EnvironmentVariable.MultiTenantEnabled && !string.IsNullOrWhiteSpace(tenantId)
            ? $"{LockKeyPrefix}-{tenantId}-{scanId}:lock"
            : $"{LockKeyPrefix}-{scanId}:lock";
    }

    /// <summary>
    /// Tries to acquire a lock for statistics generation using SETNX (set if not exists).
    /// This prevents concurrent generation of the same scan across multiple pods/processes.
    /// </summary>
    private async Task<bool> TryAcquireLockAsync(
        string scanId,
        string tenantId,
        CancellationToken cancellationToken)
    {
        var hashService = _cacheServiceFactory.CreateHashService();
        var lockKey = GetLockKey(scanId, tenantId);

        // SetIfNotExists makes this return false while the key exists. Only the first caller gets
        // true, until the key is removed or expires.
        var lockAcquired = await hashService.Set(
            lockKey,
            true,
            new CacheOptions
            {
                ExpirationType = ExpirationType.AbsoluteExpiration,
                ExpirationTimeSpan = LockExpiration,
                SetIfNotExists = true
            },
            cancellationToken);

        if (!lockAcquired)
        {
            Log.Debug("Statistics generation skipped for ScanId: {ScanId}, TenantId: {TenantId} - lock already held by another instance",
                scanId, tenantId);
        }

        return lockAcquired;
    }

    /// <summary>
    /// Releases the lock for statistics generation.
    /// This should be called in a finally block to ensure the lock is always released.
    /// </summary>
    private async Task ReleaseLockAsync(
        string scanId,
        string tenantId,
        CancellationToken cancellationToken)
    {
        // Failures here are logged and swallowed, so an exception from generation is never
        // replaced by one from the release.
        try
        {
            var hashService = _cacheServiceFactory.CreateHashService();
            var lockKey = GetLockKey(scanId, tenantId);
            await hashService.RemoveCacheItem(lockKey, cancellationToken);
        }
        catch (Exception ex)
        {
            // Log but don't throw - lock release failure should not break the main flow
            // The lock will expire after LockExpiration anyway
            Log.Warning(ex, "Failed to release statistics lock for ScanId: {ScanId}, TenantId: {TenantId}", scanId, tenantId);
        }
    }

    /// <summary>
    /// Generates statistics for a scan with Redis lock to prevent concurrent generation across pods/processes.
    /// Uses SETNX (Set If Not Exists) to acquire a distributed lock.
    /// </summary>
    /// <param name="scan">The scan to generate statistics for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if statistics were generated, false if skipped due to lock already held or if generation failed.</returns>
    public async Task<bool> GenerateStatistics(ScanDto scan, CancellationToken cancellationToken = default)
    {
        // Checked before taking the lock, so a call that is already cancelled never holds or
        // releases it.
        cancellationToken.ThrowIfCancellationRequested();

        // Try to acquire lock to prevent concurrent generation
        if (!await TryAcquireLockAsync(scan.Id, scan.TenantId, cancellationToken))
        {
            Log.Debug("GenerateStatistics skipped for scan {ScanId} - already in progress", scan.Id);
            return false;
        }

        // False covers both a held lock and a failed run. Callers cannot tell them apart from the
        // result; only the log shows which.
        try
        {
            await GenerateStatisticsInternal(scan, shouldRefreshDailyStats: false, cancellationToken);
            return true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error generating statistics for scan {ScanId}", scan.Id);
            return false;
        }
        finally
        {
            // Always release the lock, even if generation fails
            await ReleaseLockAsync(scan.Id, scan.TenantId, CancellationToken.None);
        }
    }

    /// <summary>
    /// On-demand statistics generation.
    /// Used by GraphQL when fetching from cache fails/unavailable.
    /// It bypasses the short-lived "generation complete/in-progress" check,
    /// but still uses Redis lock to prevent concurrent generation across pods/processes.
    /// </summary>
    public async Task GenerateStatisticsOnDemand(
        ScanDto scan,
        bool shouldRefreshDailyStats = false,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Try to acquire lock to prevent concurrent generation
        if (!await TryAcquireLockAsync(scan.Id, scan.TenantId, cancellationToken))
        {
            Log.Debug("GenerateStatisticsOnDemand skipped for scan {ScanId} - already in progress", scan.Id);
            return;
        }

        // Unlike GenerateStatistics, exceptions reach the caller, after the lock has been
        // released.
        try
        {
            await GenerateStatisticsInternal(scan, shouldRefreshDailyStats, cancellationToken);
        }
        finally
        {
            // Always release the lock, even if generation fails
            await ReleaseLockAsync(scan.Id, scan.TenantId, CancellationToken.None);
        }
    }

    private async Task GenerateStatisticsInternal(ScanDto scan, bool shouldRefreshDailyStats, CancellationToken cancellationToken)
    {
        using var tracer = _traceService.StartActiveSpan($"{nameof(StatisticsGenerator)}.{nameof(GenerateStatisticsOnDemand)}", ActivityKind.Server);

        await _scanCacheManager.CreateScanStats(scan, shouldRefreshDailyStats, cancellationToken);
    }

    public async Task<Dictionary<string, RemediationsStatisticsProjectionDto>> GenerateRemediationsStatisticsOnDemand(
        IEnumerable<ScanWorkflowSnapshotDto> scanWorkflowSnapshots, ScanDto scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan($"{nameof(StatisticsGenerator)}.{nameof(GenerateRemediationsStatisticsOnDemand)}", ActivityKind.Server);

        // Failed snapshots are absent from the result rather than mapped to null. An empty input
        // yields an empty dictionary.
        var remediationsStatisticsProjections = new Dictionary<string, RemediationsStatisticsProjectionDto>();

        foreach (var scanWorkflowSnapshot in scanWorkflowSnapshots)
        {
            // Each snapshot has its own try, so one failure does not stop the rest.
            try
            {
                var remediationsStatisticsProjection = await _scanCacheManager.ComputeScanWorkflowSnapshotStats(scan, scanWorkflowSnapshot, cancellationToken);
                // Add throws on a repeated snapshot Id. That throw is caught below, so the first
                // result is kept and the later one is logged as a failure.
                remediationsStatisticsProjections.Add(scanWorkflowSnapshot.Id, remediationsStatisticsProjection);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to calculate remediations statistics for workflow snapshot id {WorkflowSnapshotId}", scanWorkflowSnapshot.Id);
            }
        }

        return remediationsStatisticsProjections;
    }
}
