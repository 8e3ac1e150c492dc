/*
 * Hands out LogAggregators that share one MemoryCache per service name, so aggregators created
 * with the same name see each other's keys. Each aggregator gets its own expiry, which defaults to
 * 30 minutes. Dispose disposes every cache and empties the map.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Caching;

namespace jalridex.mdcs.common;

public sealed class LogAggregatorFactory : ILogAggregatorFactory, IDisposable
{
    private readonly TimeSpan _defaultLogAggregatorTimeSpan = TimeSpan.FromMinutes(30);
    private readonly ConcurrentDictionary<string, MemoryCache> _cacheDictionary = new();

    public ILogAggregator CreateLogAggregator(string uniqueServiceName, TimeSpan? timeSpan = null)
    {
        if (_cacheDictionary.TryGetValue(uniqueServiceName, out MemoryCache? memoryCache))
        {
            return new LogAggregator(memoryCache, timeSpan ?? _defaultLogAggregatorTimeSpan);
        }

        memoryCache = new MemoryCache(uniqueServiceName);
        _cacheDictionary.TryAdd(uniqueServiceName, memoryCache);
        return new LogAggregator(memoryCache, timeSpan ?? _defaultLogAggregatorTimeSpan);
    }

    public void Dispose()
    {
        _cacheDictionary.ForEach(e => e.Value.Dispose());
        _cacheDictionary.Clear();
    }
}
