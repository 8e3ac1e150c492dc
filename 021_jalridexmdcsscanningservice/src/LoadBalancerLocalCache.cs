/*
 * Keeps a thread-safe, in-process map from scan pool id to its load balancer, so concurrent
 * callers can look one up, add one or remove one without extra locking.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

internal sealed class LoadBalancerLocalCache : ILoadBalancerLocalCache
{
    private readonly ConcurrentDictionary<string, IScanPoolLoadBalancer> _cache = new();

    public bool TryGet(string scanPoolId, [NotNullWhen(true)] out IScanPoolLoadBalancer? loadBalancer) =>
        _cache.TryGetValue(scanPoolId, out loadBalancer);

    /// <summary>
    /// Returns false and keeps the existing entry when the id is already present, so it never
    /// replaces a load balancer.
    /// </summary>
    public bool TryAdd(string scanPoolId, IScanPoolLoadBalancer loadBalancer) => 
        _cache.TryAdd(scanPoolId, loadBalancer);

    public bool TryRemove(string scanPoolId) => 
        _cache.TryRemove(scanPoolId, out _);
}
