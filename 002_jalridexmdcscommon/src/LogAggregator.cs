using System;
using System.Runtime.Caching;

namespace jalridex.mdcs.common;

internal sealed class LogAggregator : ILogAggregator
{
    private readonly MemoryCache _memoryCache;
    private readonly TimeSpan _expireSpan;

    public LogAggregator(MemoryCache memoryCache, TimeSpan expireSpan)
    {
        _memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
        _expireSpan = expireSpan;
    }

    public void Reset(string key)
    {
        if (!_memoryCache.Contains(key))
        {
            return;
        }

        _memoryCache.Remove(key);
    }

    /// <summary>
    /// Decides whether a message for this key is logged, so repeats within the expiry window are
    /// suppressed.
    /// </summary>
    public bool ShouldLog(string key, string? value = null)
    {
        if (!_memoryCache.Contains(key))
        {
            return _memoryCache.Add(
                key,
                value ?? string.Empty,
                new CacheItemPolicy { AbsoluteExpiration = DateTimeOffset.Now.Add(_expireSpan) });
        }

        // A repeat logs only with a changed value, and the stored value is not replaced: ("k","a")
        // gives true, ("k","a") gives false, ("k","b") gives true, and ("k","b") again gives true.
        return value != null && !string.Equals(_memoryCache.Get(key) as string, value);
    }
}
