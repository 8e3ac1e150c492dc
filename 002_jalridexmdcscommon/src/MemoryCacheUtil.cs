using System;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.common;

public static class MemoryCacheUtil
{
    /// <summary>
    /// This function checks if an object use to be in the cache and has expired
    /// If it is in the cache and hasn't expired yet it will return the object stored in the cache
    /// Otherwise it will set a func to set the object which will be autimatically added to the cache
    /// and return the object returned by that function.
    /// </summary>
    /// <param name="cacheItemName">The name of the object from the cache</param>
    /// <param name="cacheExpiry">The time from now when the object from the cache will expire</param>
    /// <param name="objectSettingFunction">The function which will set the expired object in the cache and return it</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public static T? GetObjectFromCache<T>(string cacheItemName, TimeSpan cacheExpiry, Func<T> objectSettingFunction)
    {
        // Shares the process-wide default cache, so item names must be unique across all callers
        // in the process.
        ObjectCache cache = MemoryCache.Default;

        // Contains followed by the indexer can race with expiry; if the item expires between the
        // two calls, default is returned.
        if (cache.Contains(cacheItemName))
        {
            // A factory result of null is not cached, so the factory runs again on the next lookup.
            return (T?)cache[cacheItemName];
        }

        CacheItemPolicy cacheExpiration = new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add(cacheExpiry) };

        // Contains and Set are not one atomic step, so concurrent callers that miss can each run
        // the factory; the last Set wins.
        T? objReturned = objectSettingFunction.Invoke();

        // The expiry is fixed before the factory runs, so time spent in the factory reduces how
        // long the item stays cached.
        if (objReturned is not null)
        {
            cache.Set(cacheItemName, objReturned, cacheExpiration);
        }

        return objReturned;
    }

    /// <summary>
    /// This function checks if an object use to be in the cache and has expired
    /// If it is in the cache and hasn't expired yet it will return the object stored in the cache
    /// Otherwise it will set a func to set the object which will be autimatically added to the cache
    /// and return the object returned by that function.
    /// </summary>
    /// <param name="cacheItemName">The name of the object from the cache</param>
    /// <param name="cacheExpiry">The time from now when the object from the cache will expire</param>
    /// <param name="objectSettingFunction">The function which will set the expired object in the cache and return it</param>
    /// <param name="cancellationToken">The cancellation token for the function</param>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public async static Task<T?> GetObjectFromCacheAsync<T>(string cacheItemName, TimeSpan cacheExpiry, Func<CancellationToken, Task<T>> objectSettingFunction, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only before the lookup; after that the token is passed only to
        // the factory.
        cancellationToken.ThrowIfCancellationRequested();

        ObjectCache cache = MemoryCache.Default;

        if (cache.Contains(cacheItemName))
        {
            return (T?)cache[cacheItemName];
        }

        CacheItemPolicy cacheExpiration = new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add(cacheExpiry) };

        // If the factory throws or is cancelled, nothing is cached and the exception reaches the
        // caller.
        T objReturned = await objectSettingFunction.Invoke(cancellationToken).ConfigureAwait(false);

        if (objReturned is not null)
        {
            cache.Set(cacheItemName, objReturned, cacheExpiration);
        }

        return objReturned;
    }
    /// <summary>
    /// Mehtod for removing key object from cahce
    /// </summary>
    /// <param name="cacheItemName">The name of the object from cache that needs to be removed</param>
    public static void RemoveFromCache(string cacheItemName)
    {
        MemoryCache.Default.Remove(cacheItemName);
    }
}
