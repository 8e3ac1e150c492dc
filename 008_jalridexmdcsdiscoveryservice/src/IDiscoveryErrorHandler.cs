/*
 * Retries a discovery object asynchronously from the given retry data.
 */
namespace jalridex.mdcs.discovery.service;

public interface IDiscoveryErrorHandler
{
    Task Retry(RetryDiscoveryObjectData retryDiscoveryObjectData, CancellationToken cancellationToken = default);
}
