/*
 * Wraps one StackExchange.Redis database in async methods. The database is taken from the
 * multiplexer once, in the constructor, and every method uses it. Most methods forward a single
 * Redis command and turn its result into a string, bool, count or list. The string getters turn
 * empty or missing values into null. Sorted sets are read back page by page, by rank.
 */
using jalridex.mdss.caching;
using StackExchange.Redis;

namespace jalridex.mdss.caching;

public sealed class CacheWrapper : ICacheWrapper
{
    private readonly IDatabase _db;

    public CacheWrapper(IConnectionMultiplexer redis)
    {
        // With no argument, GetDatabase returns the multiplexer's default database, so every
        // command in this class goes there.
        _db = redis.GetDatabase();
    }
    /// <summary>
    /// Redis expiry applies to the whole key, so this times out every field of the hash at once.
    /// </summary>
    public async Task<bool> HashCacheItemKeyExpire(string key, string name, TimeSpan? expiry)
    {
        return await _db.KeyExpireAsync(key, expiry);
    }

    public async Task<bool> CacheItemKeyExpire(string key, TimeSpan? expiry)
    {
        // A null expiry removes any existing timeout, so the key persists.
        return await _db.KeyExpireAsync(key, expiry);
    }

    public async Task<bool> HashCacheItemDelete(string key, string name)
    {
        // True only when the field existed and was removed.
        return await _db.HashDeleteAsync(key, new RedisValue[] { name }) > 0;
    }
    
    public async Task<bool> CacheItemDelete(string key)
    {
        return await _db.KeyDeleteAsync(key);
    }

    public async Task<bool> CacheItemDeleteIfValue(string key, string value)
    {
        // Deletes the key only while it still holds exactly this value, checked and deleted in one
        // transaction; otherwise nothing changes and the result is false.
        return await _db.LockReleaseAsync(key, value);
    }

    public async Task<bool> CacheItemKeyExpireIfValue(string key, string value, TimeSpan expiry)
    {
        // Resets the timeout only while the key still holds this value, returning false otherwise.
        return await _db.LockExtendAsync(key, value, expiry);
    }
    
    public async Task<bool> CacheItemKeyExists(string key)
    {
        return await _db.KeyExistsAsync(key);
    }

    public async Task<bool> HashCacheItemKeyExists(string key, string name)
    {
        return await _db.HashExistsAsync(key, name);
    }
    
    public async Task HashSet(string key, string name, string value)
    {
        await _db.HashSetAsync(key, new HashEntry[]
        {
            new HashEntry(name, value)
        });
    }

    public async Task<long> HashDecrement(string key, string name, int value)
    {
        return await _db.HashDecrementAsync(key, name, value);
    }
    
    public async Task<long> HashIncrement(string key, string name, long value)
    {
        return await _db.HashIncrementAsync(key, name, value);
    }

    public async Task Set(string key, string value)
    {
        await _db.StringSetAsync(key, value);
    }
    
    public async Task<bool> SetIfNotExists(string key, string value, TimeSpan? expiry = null)
    {
        // When.NotExists makes this a SET NX: it returns false and leaves an existing key's value
        // and expiry untouched.
        return await _db.StringSetAsync(key, value, expiry, When.NotExists);
    }
    
    public async Task<string> Get(string key)
    {
        var value = await _db.StringGetAsync(key);
        // A stored empty string also comes back as null, so it cannot be told apart from a missing
        // key.
        return value.IsNullOrEmpty ? null : value.ToString();
    }
    
    public async Task<string> HashGet(string key, string name)
    {
        var value = await _db.HashGetAsync(key, name);
        return value.IsNullOrEmpty ? null : value.ToString();
    }
    
    public async Task<long> ListRightPush(string key, string value)
    {
        return await _db.ListRightPushAsync(key, value);
    }
    
    public async Task<bool> PushToSortedSet(string key, string value, int score)
    {
        return await  _db.SortedSetAddAsync(key, value, score);
    }

    public async Task<List<string>> ListRange(string key)
    {
       // Reads the whole list; an empty or missing list gives null rather than an empty list.
       return await GetRedisValuesAsync(key);
    }

    /// <summary>
    /// Yields pages from the highest score down. With 2500 members and the default page size, it
    /// yields 1000, 1000, 500 and then one empty page. Adding or removing members between pages
    /// shifts the ranks.
    /// </summary>
    public async IAsyncEnumerable<IEnumerable<string>> GetSortedSetPaginatedRange(string key, int objectsPerIteration = 1000)
    {
        var start = 0;
        IEnumerable<string> entries;

        do
        {
            // The start and objectsPerIteration values go to SortedSetRangeByRankAsync as rank
            // bounds, not as scores.
            entries = (await _db.SortedSetRangeByRankAsync(key, start, start + objectsPerIteration - 1, order: Order.Descending)).ToStringArray().ToList();

            // The next page's ranks start right after this one's, e.g. 0–999, then 1000–1999.
            start += objectsPerIteration;

            yield return entries;
        } while (entries.Any());
    }
    
    public async Task<string?> ListGetLastElementByIndex(string key)
    {
        // Index -1 is the last element, at the right end of the list.
        var value = await _db.ListGetByIndexAsync(key, -1);
        return value.IsNullOrEmpty ? null : value.ToString();
    }

    public async Task<long> ListRemove(string key, string value)
    {
        // With the default count, every matching occurrence is removed; the result is how many
        // were removed.
        return await _db.ListRemoveAsync(key, value);
    }
    
    public async Task<bool> RemoveFromSortedSet(string key, string value)
    {
        return await  _db.SortedSetRemoveAsync(key, value);
    }
    
    public async Task<bool> FlushDatabase()
    {
        try
        {
           // FLUSHDB clears every key in this database, not only those this class wrote; any
           // exception becomes a false result.
           await _db.ExecuteAsync("FLUSHDB");
           return true;
        }
        catch
        {
            return false;
        }
    }

    public async IAsyncEnumerable<string> GetHashCacheItems(string pattern)
    {
        // The argument is used as a single hash key: HKEYS lists that hash's field names, with no
        // wildcard matching.
        foreach (var item in await _db.HashKeysAsync(pattern))
        {
            yield return item;
        }
    }
    
    public async Task<bool> AnyHashCacheItemPattern(string pattern)
    {
        // True when that hash exists with at least one field.
        return await _db.HashLengthAsync(pattern) > 0;
    }
    
    private async Task<List<string>?> GetRedisValuesAsync(string key)
    {
        var redisList = await _db.ListRangeAsync(key);

        return redisList.Length == 0 ? null : redisList.Select(rv => rv.ToString()).ToList();
    }
}
