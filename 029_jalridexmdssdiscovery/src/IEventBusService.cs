/*
 * Event bus contract for discovery. Subscriptions register callbacks for discovery requests,
 * stopped scans, storage connection tests and telemetry reconfiguration; each callback gets the
 * message and a cancellation token. Publishers send request-finished events, per-object success
 * and failure events, and republished start events.
 */
namespace jalridex.mdss.discovery;

using eventbus.common;
using jalridex.mdcs.common;

public interface IEventBusService
{
    Task SubscribeToRequestDiscoveryEvent(Func<RequestDiscoveryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);

    Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);
    
    Task PublishDiscoveryRequestFinished(DiscoveryRequestFinishedEvent message,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The process-flow argument is nullable, so callers may publish without saying whether
    /// scanning follows.
    /// </summary>
    Task PublishObjectDiscoveryFinishedEvent(ObjectDiscoveryFinishedEvent message, ScanProcessFlowMessage? scanProcessFlow,
        CancellationToken cancellationToken = default);
    
    Task PublishObjectDiscoveryFailedEvent(ObjectDiscoveryFailedEvent message, CancellationToken cancellationToken = default);
    
    /// <summary>
    /// Unlike the other subscriptions, this callback must produce a StorageValidationRpcResponse,
    /// not just complete.
    /// </summary>
    Task SubscribeToRequestTestStorageConnectionEvent(Func<RequestTestStorageConnectionRpcEvent, CancellationToken, Task<StorageValidationRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sends a subfolder a worker found back to the central discovery as a new start event.
    /// </summary>
    Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default);
}
