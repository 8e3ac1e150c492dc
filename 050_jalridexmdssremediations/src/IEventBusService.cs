/*
 * Declares the bus endpoints that a per-protocol remediation worker uses. Subscribe methods
 * register handlers for action starts, scan stops and RPC requests; Publish methods report
 * completed actions; PublishRpc sends a request and awaits its typed reply.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// Bus endpoints of a per-protocol remediation worker (the consumer side of what the central
/// remediations service publishes on "remediations_to_remediations_sdk").
/// </summary>
public interface IEventBusService
{
    /// <summary>
    /// Start events are one-way: the callback returns nothing, and the outcome goes back through
    /// the matching Publish...Completed method.
    /// </summary>
    Task SubscribeToRemediationActionStartEvent(Func<RemediationActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishRemediationActionCompletedEvent(RemediationActionCompletedEvent remediationActionCompletedEvent, CancellationToken cancellationToken = default);
    Task SubscribeToTriggeredActionStartEvent(Func<TriggeredActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishTriggeredActionCompletedEvent(TriggeredActionCompletedEvent triggeredActionCompletedEvent, CancellationToken cancellationToken = default);
    Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// TResponse must derive from RpcResponse and have a parameterless constructor.
    /// </summary>
    Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, CancellationToken cancellationToken = default) where TResponse : RpcResponse, new();
    /// <summary>
    /// For each RPC subscription, the value the callback returns is the reply sent back for that
    /// request.
    /// </summary>
    Task SubscribeToGetObjectInformationRpcEvent(Func<GetObjectInformationRpcEvent, CancellationToken, Task<GetObjectInformationResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRemediationActionPreProcessRpcEvent(Func<RemediationActionPreProcessRpcEvent, CancellationToken, Task<RemediationActionPreProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRemediationActionPostProcessRpcEvent(Func<RemediationActionPostProcessRpcEvent, CancellationToken, Task<RemediationActionPostProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToRollbackOnSourceRpcEvent(Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteFoldersSpecificEvent(Func<DeleteFoldersSpecificEvent, CancellationToken, Task<DeleteFoldersSpecificRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
}
