/*
 * Declares the low-level cache operations over plain keys, hash fields, lists and sorted sets,
 * each returning a Task except the two streaming scans. Many write and delete calls return a bool,
 * while the hash counters and the list push and remove return a long.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace jalridex.mdss.caching
{
    public interface ICacheWrapper
    {
        Task<bool> CacheItemKeyExpire(string key, TimeSpan? expiry);

        Task<bool> HashCacheItemKeyExpire(string key, string name, TimeSpan? expiry);

        Task<bool> HashCacheItemDelete(string key, string name);

        Task<bool> CacheItemDelete(string key);

        /// <summary>
        /// Deletes the key, or sets its expiry, only while it still holds the given value; the
        /// check and the change are one step on the server.
        /// </summary>
        Task<bool> CacheItemDeleteIfValue(string key, string value);

        /// <summary>
        /// Unlike CacheItemKeyExpire, the expiry here is required rather than nullable.
        /// </summary>
        Task<bool> CacheItemKeyExpireIfValue(string key, string value, TimeSpan expiry);

        Task<bool> CacheItemKeyExists(string key);

        Task<bool> HashCacheItemKeyExists(string key, string name);

        Task HashSet(string key, string name, string value);

        Task Set(string key, string value);

        /// <summary>
        /// Expiry is optional here, defaulting to null.
        /// </summary>
        Task<bool> SetIfNotExists(string key, string value, TimeSpan? expiry = null);

        Task<string> HashGet(string key, string name);

        /// <summary>
        /// Decrement takes an int amount while HashIncrement takes a long, and both return a long.
        /// </summary>
        Task<long> HashDecrement(string key, string name, int value);

        Task<long> HashIncrement(string key, string name, long value);

        Task<string?> Get(string key);
        Task<long> ListRightPush(string key, string value);
        Task<List<string>> ListRange(string key);
        Task<string> ListGetLastElementByIndex(string key);
        Task<long> ListRemove(string key, string value);
        /// <summary>
        /// Returns matches as an async sequence instead of one awaited collection.
        /// </summary>
        IAsyncEnumerable<string> GetHashCacheItems(string pattern);
        Task<bool> AnyHashCacheItemPattern(string pattern);
        IAsyncEnumerable<IEnumerable<string>> GetSortedSetPaginatedRange(string key, int objectsPerIteration = 1000);
        Task<bool> PushToSortedSet(string key, string value, int score);

        Task<bool> RemoveFromSortedSet(string key, string value);

        Task<bool> FlushDatabase();
    }
}
