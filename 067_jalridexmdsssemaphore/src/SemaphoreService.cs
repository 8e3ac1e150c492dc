/*
 * Keeps a cache-backed lease for each key. One instance holds the key until its keepAlive lapses,
 * and HandleExecution renews the lease for its holder.
 */
using jalridex.mdss.caching;

namespace jalridex.mdss.semaphore;

public sealed class SemaphoreService(ICacheWrapper cache) : ISemaphoreService
{
    public async Task<bool> Register(string key, string instanceId, TimeSpan keepAlive, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        return await cache.SetIfNotExists(key, instanceId, keepAlive);
    }

    public async Task<SemaphoreResult> HandleExecution(string key, string instanceId, TimeSpan keepAlive, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var holder = await cache.Get(key);
        if (holder == instanceId)
        {
            await cache.CacheItemKeyExpire(key, keepAlive);
            return SemaphoreResult.Execute;
        }

        // When the key is free, the first claim answers Ping rather than Execute. If another
        // instance claims the key first, SetIfNotExists fails and this one waits like any other
        // non-holder.
        if (holder is null && await cache.SetIfNotExists(key, instanceId, keepAlive))
        {
            return SemaphoreResult.Ping;
        }

        return SemaphoreResult.Wait;
    }
}
