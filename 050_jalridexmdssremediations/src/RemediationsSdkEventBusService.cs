/*
 * Maps every IEventBusService call of a remediation worker onto event bus options. Subclasses fix
 * the protocol and the scan-stopped queue name. Incoming action and RPC subscriptions build
 * per-protocol queue and routing key names from a prefix. Completed events and outgoing RPCs go to
 * fixed shared routes that do not depend on the protocol.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

/// <summary>
/// <see cref="IEventBusService"/> for one protocol: every per-protocol queue and routing key is
/// "{prefix}{protocol}" on "remediations_to_remediations_sdk", as the central service publishes
/// them; the scan-stopped fanout gets the worker's own queue.
/// </summary>
public abstract class RemediationsSdkEventBusService(IEventBusFactory eventBusFactory, ProtocolType protocolType, string stopQueueName)
    : EventBusServiceBase(eventBusFactory), IEventBusService
{
    /// <summary>
    /// With prefix "rollback_action_source_start_" and protocol Ftp, the routing key is
    /// "rollback_action_source_start_Ftp" and the queue name is that plus QueueTag. The enum is
    /// interpolated by member name, so renaming a ProtocolType member changes the routes.
    /// </summary>
    private EventBusOptions ProtocolOptions(string prefix) =>
        RemediationsEvents.GetDirectEventBusOptions($"{prefix}{protocolType}{RemediationsEvents.QueueTag}",
            RemediationsEvents.RemediationToRemediationsSdkExchange, $"{prefix}{protocolType}");

    /// <summary>
    /// Each worker binds only its own protocol's routing key on the shared exchange, so start
    /// events meant for other protocols do not reach it.
    /// </summary>
    public Task SubscribeToRemediationActionStartEvent(Func<RemediationActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.Subscribe(ProtocolOptions(RemediationsEvents.RemediationActionStartRoutingKeyPrefix), callbackFunction, cancellationToken);

    /// <summary>
    /// Completion goes to one route shared by all protocols, not to a per-protocol one.
    /// </summary>
    public Task PublishRemediationActionCompletedEvent(RemediationActionCompletedEvent remediationActionCompletedEvent, CancellationToken cancellationToken = default) =>
        EventBus.Publish(remediationActionCompletedEvent, RemediationsEvents.GetOptions(RemediationsEvents.RemediationActionCompletedEvent), cancellationToken);

    public Task SubscribeToTriggeredActionStartEvent(Func<TriggeredActionStartEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.Subscribe(ProtocolOptions(RemediationsEvents.TriggeredActionStartRoutingKeyPrefix), callbackFunction, cancellationToken);

    public Task PublishTriggeredActionCompletedEvent(TriggeredActionCompletedEvent triggeredActionCompletedEvent, CancellationToken cancellationToken = default) =>
        EventBus.Publish(triggeredActionCompletedEvent, RemediationsEvents.GetOptions(RemediationsEvents.TriggeredActionCompletedEvent), cancellationToken);

    /// <summary>
    /// The queue name comes from the subclass, so each worker consumes its own copy of the fanout
    /// instead of competing with other workers for it.
    /// </summary>
    public Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.Subscribe(ScanEvents.GetScanStoppedFanoutEventOptions(stopQueueName), callbackFunction, cancellationToken);

    /// <summary>
    /// The route is picked from the message's runtime type; other types throw before anything is sent.
    /// </summary>
    public Task<TResponse> PublishRpc<TResponse>(EventBusInternalMessage message, CancellationToken cancellationToken = default) where TResponse : RpcResponse, new()
    {
        // Matching is on the runtime type, so a subclass of one of these types takes that type's
        // route.
        var options = message switch
        {
            ObjectIdentityDbRpcEvent => RemediationsEvents.GetOptions(RemediationsEvents.ObjectIdentityDbRequestRpc),
            ObjectInformationDbRpcEvent => RemediationsEvents.GetOptions(RemediationsEvents.ObjectInformationDbRpc),
            AccountDbQueryEvent => RemediationsEvents.GetOptions(RemediationsEvents.AccountDbQuery),
            _ => throw new ArgumentOutOfRangeException(nameof(message))
        };
        return EventBus.PublishRpc<EventBusInternalMessage, TResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// RPC subscriptions follow the same per-protocol naming, and the callback's return value is
    /// the reply.
    /// </summary>
    public Task SubscribeToGetObjectInformationRpcEvent(Func<GetObjectInformationRpcEvent, CancellationToken, Task<GetObjectInformationResponse>> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.SubscribeRpc(ProtocolOptions(RemediationsEvents.GetObjectInformationRoutingKeyPrefix), callbackFunction, cancellationToken);

    public Task SubscribeToRemediationActionPreProcessRpcEvent(Func<RemediationActionPreProcessRpcEvent, CancellationToken, Task<RemediationActionPreProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.SubscribeRpc(ProtocolOptions(RemediationsEvents.RemediationActionPreProcessRoutingKeyPrefix), callbackFunction, cancellationToken);

    public Task SubscribeToRemediationActionPostProcessRpcEvent(Func<RemediationActionPostProcessRpcEvent, CancellationToken, Task<RemediationActionPostProcessRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.SubscribeRpc(ProtocolOptions(RemediationsEvents.RemediationActionPostProcessRoutingKeyPrefix), callbackFunction, cancellationToken);

    /// <summary>
    /// This uses a literal prefix where the other subscriptions use RemediationsEvents constants;
    /// the publisher's routing key must carry the same text.
    /// </summary>
    public Task SubscribeToRollbackOnSourceRpcEvent(Func<RollbackToOriginalRpcEvent, CancellationToken, Task<RollbackToOriginalRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.SubscribeRpc(ProtocolOptions("rollback_action_source_start_"), callbackFunction, cancellationToken);

    public Task SubscribeToDeleteFoldersSpecificEvent(Func<DeleteFoldersSpecificEvent, CancellationToken, Task<DeleteFoldersSpecificRpcResponse>> callbackFunction, CancellationToken cancellationToken = default) =>
        EventBus.SubscribeRpc(ProtocolOptions(RemediationsEvents.DeleteFoldersSpecificRoutingKeyPrefix), callbackFunction, cancellationToken);
}
