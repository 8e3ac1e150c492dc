/*
 * Declares an asynchronous contract for list and sorted-set storage addressed by string keys, plus
 * setting a key's expiry and flushing the whole cache. Push methods take CacheOptions, while read
 * and remove methods take only the key and value, and every member accepts an optional
 * cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.caching
{
    public interface ICacheListService
    {
        Task SetCacheItemExpiration(string key, TimeSpan? timeSpan, CancellationToken cancellationToken = default);

        Task RightPush(string key, string value, CacheOptions cacheOptions, CancellationToken cancellationToken = default);
        Task<IEnumerable<string>> Get(string key, CancellationToken cancellationToken = default);
        Task<string> GetLast(string key, CancellationToken cancellationToken = default);
        Task<bool> RemoveElement(string key, string value, CancellationToken cancellationToken = default);
        /// <summary>
        /// The Task yields an async stream whose items are pages of members sized by
        /// objectsPerIteration, which is 1000 unless given.
        /// </summary>
        Task<IAsyncEnumerable<IEnumerable<string>>> GetPaginatedSortedSet(string key, int objectsPerIteration = 1000, CancellationToken cancellationToken = default);
        Task PushSortedSet(string key, string value, int score, CacheOptions cacheOptions, CancellationToken cancellationToken = default);
        Task<bool> RemoveSortedSetElement(string key, string value, CancellationToken cancellationToken = default);
        Task<bool> FlushCache(CancellationToken cancellationToken = default);
    }
}
