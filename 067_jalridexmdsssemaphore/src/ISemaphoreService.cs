namespace jalridex.mdss.semaphore;

/// <summary>
/// A lock shared by the instances of a service through the cache: one instance at a time holds the key
/// and keeps it alive within each keep-alive window.
/// </summary>
public interface ISemaphoreService
{
    Task<bool> Register(string key, string instanceId, TimeSpan keepAlive, CancellationToken cancellationToken = default);

    Task<SemaphoreResult> HandleExecution(string key, string instanceId, TimeSpan keepAlive, CancellationToken cancellationToken = default);
}
