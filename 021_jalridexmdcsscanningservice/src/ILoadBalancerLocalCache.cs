/*
 * Cache of load balancers keyed by scan pool ID, with Try methods that report success as a
 * boolean.
 */
namespace jalridex.mdcs.scanning.service;

internal interface ILoadBalancerLocalCache
{
    internal bool TryGet(string scanPoolId, out IScanPoolLoadBalancer loadBalancer);

    internal bool TryAdd(string scanPoolId, IScanPoolLoadBalancer loadBalancer);

    internal bool TryRemove(string scanPoolId);
}
