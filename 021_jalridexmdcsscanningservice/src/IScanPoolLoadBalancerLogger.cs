/*
 * Structured logging for the load balancer lifecycle: finding scan pools for a tenant,
 * initialization success or failure, and adding, removing and refreshing the balancer of each
 * pool.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IScanPoolLoadBalancerLogger
{
    void LogTryingToFindScanPools(string tenantId);
    void LogCouldNotRetrieveScanPools(string logMessage);
    void LogScanPoolsListEmpty(string logMessage);
    void LogSuccessfullyInitialized(string tenantId);
    void LogCouldNotInitialize(Exception ex);
    void LogLoadBalancerAdded(string scanPoolId, string scanPoolName);
    /// <summary>
    /// Logged when an add finds a balancer already registered for that pool.
    /// </summary>
    void LogLoadBalancerAlreadyExists(string scanPoolId, string scanPoolName);
    void LogLoadBalancerRemoved(string scanPoolId);
    void LogLoadBalancerNotFoundForRemoval(string scanPoolId);
    void LogLoadBalancerRefreshFailed(Exception ex, string scanPoolId);
    void LogLoadBalancerRefreshed(string scanPoolId);
}
