/*
 * Declares the async contract for a typed cache. Generic values live under plain keys, or as named
 * fields inside a hash key. The write and counter methods take CacheOptions, while reads, deletes
 * and existence checks do not. Every method accepts an optional CancellationToken, which defaults
 * to none.
 */
namespace jalridex.mdss.caching;

public interface ICacheHashService
{
    /// <summary>
    /// Checks the whole key; HashCacheItemKeyExists checks one field within a hash key.
    /// </summary>
    Task<bool> CacheItemKeyExists(string key, CancellationToken cancellationToken = default);
    Task<bool> RemoveCacheItem(string key, CancellationToken cancellationToken = default);
    /// <summary>
    /// Remove the key, or renew its expiry, only while it still holds this value (as Set stored
    /// it), so a caller cannot touch a key that expired and was written again by someone else.
    /// </summary>
    Task<bool> RemoveCacheItemIfValue<T>(string key, T value, CancellationToken cancellationToken = default);
    Task<bool> SetCacheItemExpirationIfValue<T>(string key, T value, TimeSpan timeSpan, CancellationToken cancellationToken = default);
    Task<bool> RemoveHashCacheItem(string key, string name, CancellationToken cancellationToken = default);
    Task<bool> Set<T>(string key, T value, CacheOptions cacheOptions, CancellationToken cancellationToken = default);
    Task<bool> HashSet<T>(string key, string name, T value, CacheOptions cacheOptions, CancellationToken cancellationToken = default);
    Task<T?> HashGet<T>(string key, string name, CancellationToken cancellationToken = default);
    Task<T?> Get<T>(string key, CancellationToken cancellationToken = default);
    Task<T?> GetCacheItemSlideExpiration<T>(string key, TimeSpan timeSpan, CancellationToken cancellationToken = default);
    Task<T?> GetHashCacheItemSlideExpiration<T>(string key, string name, TimeSpan timeSpan, CancellationToken cancellationToken = default);
    /// <summary>
    /// The decrement amount is an int and the increment amount a long; both return the counter as
    /// long?.
    /// </summary>
    Task<long?> HashDecrement(string key, string name, int value, CacheOptions cacheOptions, CancellationToken cancellationToken = default);
    Task<long?> HashIncrement(string key, string name, long value, CacheOptions cacheOptions, CancellationToken cancellationToken = default);
    Task<bool> AnyKeysByPattern(string pattern, CancellationToken cancellationToken = default);
    IAsyncEnumerable<string> GetKeysByPattern(string pattern, CancellationToken cancellationToken = default);
    Task<bool> HashCacheItemKeyExists(string key, string name, CancellationToken cancellationToken = default);
    Task<bool> FlushCache(CancellationToken cancellationToken = default);
}
