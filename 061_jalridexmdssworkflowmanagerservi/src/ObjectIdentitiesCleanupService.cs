/*
 * Deletes orphaned object identities under a cache-based lock, and separately deletes object
 * identity actions older than a retention time. A caller that finds the lock taken sets a pending
 * flag and returns false. The lock holder runs cleanup passes until no pending flag remains, so
 * requests that arrive mid-run are served by the current holder. While the passes run, a
 * background heartbeat keeps extending the lock's TTL. The lock entry, the pending flag and the
 * heartbeat all go through the one hash service created in the constructor.
 */
using jalridex.mdss.caching;

using jalridex.mdss.database.common;

using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ObjectIdentitiesCleanupService : IObjectIdentitiesCleanupService
{
    private readonly IObjectIdentityRepository _objectIdentityRepository;
    private readonly IObjectIdentityActionRepository _objectIdentityActionRepository;
    private readonly ICacheHashService _cacheHashService;

    // The lock uses a 30s heartbeat TTL that is renewed every 15s, so a crashed
    // run releases it on its own. The pending flag lives for 6h so a queued
    // request is still picked up by the next run.
    private static readonly TimeSpan PendingExpiration = TimeSpan.FromHours(6);
    private static readonly TimeSpan LockHeartbeatTtl = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan LockRenewalInterval = TimeSpan.FromSeconds(15);
    private const string CacheLockKey = "ObjectIdentityCleanup:lock";
    private const string CachePendingKey = "ObjectIdentityCleanup:pending";
    /// <summary>
    /// SetIfNotExists makes the first Set an atomic claim, and CleanObjectsDependencies reads its
    /// returned bool as whether this caller took the lock.
    /// </summary>
    private static readonly CacheOptions LockOptions = new()
    {
        ExpirationType = ExpirationType.Absolute,
        ExpirationTimeSpan = LockHeartbeatTtl,
        SetIfNotExists = true,
    };
    /// <summary>
    /// Same TTL but without SetIfNotExists, so each renewal overwrites the held entry and restarts
    /// its 30s countdown.
    /// </summary>
    private static readonly CacheOptions LockRenewalOptions = new()
    {
        ExpirationType = ExpirationType.Absolute,
        ExpirationTimeSpan = LockHeartbeatTtl,
    };
    private static readonly CacheOptions PendingOptions = new()
    {
        ExpirationType = ExpirationType.Absolute,
        ExpirationTimeSpan = PendingExpiration,
    };

    public ObjectIdentitiesCleanupService(
        IObjectIdentityRepository objectIdentityRepository,
        IObjectIdentityActionRepository objectIdentityActionRepository,
        ICacheServiceFactory cacheServiceFactory)
    {
        _objectIdentityRepository = objectIdentityRepository;
        _objectIdentityActionRepository = objectIdentityActionRepository;
        _cacheHashService = cacheServiceFactory.CreateHashService();
    }

    public async Task<bool> CleanObjectsDependencies(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var acquired = await _cacheHashService.Set<bool>(CacheLockKey, true, LockOptions, cancellationToken);
        if (!acquired)
        {
            Log.Information("Orphaned object identity cleanup already in progress. Queuing a follow-up run.");
            // The flag starts no work by itself. The holder's loop sees it after its current pass
            // and runs once more. Several queued callers write the same key, so they collapse into
            // at most one extra pass.
            await _cacheHashService.Set<bool>(CachePendingKey, true, PendingOptions, cancellationToken);
            return false;
        }

        try
        {
            // Runs the cleanup loop while a heartbeat keeps the lock alive.
            await RunWithHeartbeat((CancellationToken innerToken) => RunIdentityCleanupLoopAsync(innerToken), cancellationToken);
        }
        finally
        {
            // Release the lock even if the caller was cancelled.
            await _cacheHashService.RemoveCacheItem(CacheLockKey, CancellationToken.None);
        }

        // True means this caller held the lock and finished the loop, even if passes only logged
        // errors. Cancellation during the loop throws instead, after the lock is removed.
        return true;
    }

    // Pairs the supplied work with a background lock-renewal loop. The heartbeat is
    // cancelled and awaited even if the work throws.
    private async Task RunWithHeartbeat(Func<CancellationToken, Task> work, CancellationToken cancellationToken)
    {
        // Linked to the caller's token, so caller cancellation also stops the heartbeat. Its own
        // cancel stops the heartbeat when the work ends normally.
        using var heartbeatCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        var heartbeatTask = RunLockHeartbeatAsync(heartbeatCts.Token);
        try
        {
            await work(cancellationToken);
        }
        finally
        {
            await heartbeatCts.CancelAsync();
            // Awaiting the heartbeat before returning means no renewal can rewrite the lock key
            // after the caller's finally block has removed it.
            await heartbeatTask;
        }
    }

    private async Task RunIdentityCleanupLoopAsync(CancellationToken cancellationToken)
    {
        do
        {
            // Clearing the flag before the pass means a request that arrives during the pass sets
            // it again and gets another iteration. Clearing it afterwards could drop that request.
            await _cacheHashService.RemoveCacheItem(CachePendingKey, cancellationToken);
            await RunOneIdentityCleanupIterationAsync(cancellationToken);
        }
        while (await _cacheHashService.CacheItemKeyExists(CachePendingKey, cancellationToken));
    }

    /// <summary>
    /// Non-cancellation errors are logged and swallowed, so a failing pass neither ends the loop
    /// with an exception nor skips a queued rerun. Cancellation still propagates.
    /// </summary>
    private async Task RunOneIdentityCleanupIterationAsync(CancellationToken cancellationToken)
    {
        try
        {
            Log.Information("Starting cleanup of orphaned object identities");
            var deletedCount = await _objectIdentityRepository.DeleteOrphanedObjectIdentities(cancellationToken);
            Log.Information("Cleaned up {DeletedCount} orphaned object identities", deletedCount);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to clean up orphaned object identities");
        }
    }

    // Extends the lock's TTL every LockRenewalInterval for the duration of the active run.
    // If the process dies mid-run the TTL simply lapses and the lock is released.
    private async Task RunLockHeartbeatAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // Renewing at 15s against a 30s TTL leaves 15s of slack. For example, a renewal at
                // t=15s pushes expiry to t=45s, so one slow write does not let the lock lapse.
                await Task.Delay(LockRenewalInterval, cancellationToken);
                // CancellationToken.None means that once the delay has elapsed, the renewal write
                // is not cut short by the heartbeat being cancelled.
                await _cacheHashService.Set<bool>(CacheLockKey, true, LockRenewalOptions, CancellationToken.None);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Takes no lock. Failures other than cancellation are only logged, so the caller cannot tell
    /// success from failure.
    /// </summary>
    public async Task DeleteOldObjectIdentityActions(DateTime retentionDateTime, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            Log.Information("Starting deletion of old object identity actions before {RetentionDateTime}", retentionDateTime);
            await _objectIdentityActionRepository.DeleteOldObjectIdentityActions(retentionDateTime, cancellationToken);
            Log.Information("Successfully deleted old object identity actions before {RetentionDateTime}", retentionDateTime);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to delete old object identity actions before {RetentionDateTime}", retentionDateTime);
        }
    }
}
