/*
 * Event bus operations used by the remediations service: publishing events and RPC requests, and
 * registering handlers for incoming events. Each Subscribe method takes a callback that receives
 * the message and a cancellation token; the RPC subscriptions return a typed response to the
 * caller. ObjectScannedEvent has separate subscriptions for high, medium and low priority.
 */
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.events;

namespace jalridex.mdss.remediations.service;

public interface IEventBusService
{
    Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default);

    Task PublishRemediationActionStartEvent(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken = default);

    Task SubscribeToRemediationActionCompletedEvent(Func<RemediationActionCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToObjectScannedEventHigh(Func<ObjectScannedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToObjectScannedEventMedium(Func<ObjectScannedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToObjectScannedEventLow(Func<ObjectScannedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToObjectIdentityDbRpcEvent(Func<ObjectIdentityDbRpcEvent, CancellationToken, Task<ObjectIdentityDbEventRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToObjectInformationDbRpcEvent(Func<ObjectInformationDbRpcEvent, CancellationToken, Task<ObjectInformationDbRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Generic request/response call: the message must derive from EventBusInternalMessage and the
    /// response type must be an RpcResponse with a parameterless constructor.
    /// </summary>
    Task<TResponse> PublishRpc<T, TResponse>(T message, CancellationToken cancellationToken = default)
        where T : EventBusInternalMessage
        where TResponse : RpcResponse, new();

    Task SubscribeToCancelFileEvent(Func<CancelFileEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToDeleteEmptyFoldersEvent(Func<DeleteEmptyFoldersEvent, CancellationToken, Task<DeleteEmptyFoldersRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task<DeleteFoldersSpecificRpcResponse> PublishDeleteFoldersSpecificEvent(DeleteFoldersSpecificEvent deleteFoldersSpecificEvent, CancellationToken cancellationToken = default);
    /// <summary>
    /// Announces that a file's processing has finished; FileProcessingCompletionService sends it
    /// after flushing the file's final state.
    /// </summary>
    Task PublishFilePostProcessedEvent(FilePostProcessedEvent message, CancellationToken cancellationToken = default);

    Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other members, the cancellation token here has no default value and must be
    /// passed.
    /// </summary>
    Task SubscribeToObjectNotScannedEvent(Func<ObjectNotScannedEvent, CancellationToken, Task> objectNotScannedEventHandler, CancellationToken cancellationToken);
}
