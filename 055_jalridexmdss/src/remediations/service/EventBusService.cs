/*
 * Routes the remediation service's messages over the event bus without doing any processing of its
 * own. Each method builds an EventBusOptions value from a static options helper and hands it, with
 * the message or callback, to the inherited EventBus member's Publish, PublishRpc, Subscribe or
 * SubscribeRpc. Several routes embed the message's StorageProtocolType into queue and routing
 * names on the "remediations_to_remediations_sdk" exchange, which sends each protocol's traffic to
 * its own queue. Most methods check the cancellation token before building options. The generic
 * PublishRpc picks its route from the message's runtime type name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.events;
using jalridex.mdss.remediations.consumerEvents;
using jalridex.mdss.optel;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// The attribute only drops this class from coverage reports; the constructor passes the bus
/// factory to EventBusServiceBase, which supplies the EventBus member used by every method below.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. Tested indirectly via integration.")]
public sealed class EventBusService(IEventBusFactory eventBusFactory, ITraceService traceService) : EventBusServiceBase(eventBusFactory), IEventBusService, IGetTelemetryEventBusService
{
    /// <summary>
    /// Only PublishRemediationActionStartEvent uses this; no other method here opens a span.
    /// </summary>
    private readonly ITraceService _traceService = traceService;
    
    public async Task PublishRemediationActionStartEvent(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The span is named after the method, uses ActivityKind.Server and is disposed when the
        // method returns, so it covers building the options and awaiting the publish.
        using var tracer = _traceService.StartActiveSpan("PublishRemediationActionStartEvent", ActivityKind.Server, null, null);
        // With a StorageProtocolType that renders as X, this gives the routing name
        // "remediation_action_start_X" and, on the next line, the queue
        // "remediation_action_start_X_queue". A new protocol value therefore needs a matching
        // consumer queue.
        var eventName = $"remediation_action_start_{remediationActionStartEvent.StorageProtocolType}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{eventName}_queue", "remediations_to_remediations_sdk", eventName);
        await EventBus.Publish(remediationActionStartEvent, options, cancellationToken);
    }

    /// <summary>
    /// Uses the same per-protocol naming as the start event, but as an RPC, so the awaited task
    /// completes with the typed reply instead of returning once the message is sent.
    /// </summary>
    public async Task<DeleteFoldersSpecificRpcResponse> PublishDeleteFoldersSpecificEvent(DeleteFoldersSpecificEvent deleteFoldersSpecificEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var eventName = $"delete_folders_specific_{deleteFoldersSpecificEvent.StorageProtocolType}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{eventName}_queue", "remediations_to_remediations_sdk", eventName);
        return await EventBus.PublishRpc<DeleteFoldersSpecificEvent, DeleteFoldersSpecificRpcResponse>(deleteFoldersSpecificEvent, options, cancellationToken);
    }

    public async Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Unlike the per-protocol routes, the options are looked up by the message type's name
        // alone.
        var options = RemediationsEvents.GetOptions(nameof(GetScanEvent));
        return await EventBus.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(message, options, cancellationToken);
    }

    public async Task SubscribeToRemediationActionCompletedEvent(Func<RemediationActionCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = RemediationsEvents.GetOptions(nameof(RemediationActionCompletedEvent));
        // Only registers the callback with the bus; the handling logic belongs to whatever the
        // caller passes in.
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task PublishTriggeredActionStartEvent(TriggeredActionStartEvent triggeredActionStartEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Same naming scheme as PublishRemediationActionStartEvent, with the prefix
        // "triggered_action_start_".
        var eventName = $"triggered_action_start_{triggeredActionStartEvent.StorageProtocolType}";
        var options = RemediationsEvents.GetDirectEventBusOptions($"{eventName}_queue", "remediations_to_remediations_sdk", eventName);
        await EventBus.Publish(triggeredActionStartEvent, options, cancellationToken);
    }

    public async Task SubscribeToTriggeredActionCompletedEvent(Func<TriggeredActionCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = RemediationsEvents.GetOptions(nameof(TriggeredActionCompletedEvent));
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectScannedEventHigh(Func<ObjectScannedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The High, Medium and Low subscriptions share the ObjectScannedEvent payload type and
        // differ only in the options key. A caller wanting all three levels must subscribe to each
        // one.
        var options = ScanningToRemediationEvents.GetOptions("ObjectScannedEventHigh");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectScannedEventMedium(Func<ObjectScannedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = ScanningToRemediationEvents.GetOptions("ObjectScannedEventMedium");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectScannedEventLow(Func<ObjectScannedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = ScanningToRemediationEvents.GetOptions("ObjectScannedEventLow");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }
    
    public async Task SubscribeToDeleteEmptyFoldersEvent(Func<DeleteEmptyFoldersEvent, CancellationToken, Task<DeleteEmptyFoldersRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The options key is "DeleteFoldersEvent", not the DeleteEmptyFoldersEvent type name. The
        // callback's returned DeleteEmptyFoldersRpcResponse is what SubscribeRpc sends back as the
        // reply.
        var options = RemediationsEvents.GetOptions("DeleteFoldersEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Uses fanout options built with "stop_remediations" rather than a plain event-name
        // lookup.
        var options = ScanEvents.GetScanStoppedFanoutEventOptions("stop_remediations");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectIdentityDbRpcEvent(Func<ObjectIdentityDbRpcEvent, CancellationToken, Task<ObjectIdentityDbEventRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The key is the literal "ObjectIdentityDbRequestRpcEvent", which differs from the
        // ObjectIdentityDbRpcEvent type name.
        var options = RemediationsEvents.GetOptions("ObjectIdentityDbRequestRpcEvent");
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectInformationDbRpcEvent(Func<ObjectInformationDbRpcEvent, CancellationToken, Task<ObjectInformationDbRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = RemediationsEvents.GetOptions(nameof(ObjectInformationDbRpcEvent));
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task PublishFilePostProcessedEvent(FilePostProcessedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // These options come from jalridex.mdss.eventbus.Events rather than RemediationsEvents.
        var options = jalridex.mdss.eventbus.Events.GetOptions(nameof(FilePostProcessedEvent));
        await EventBus.Publish(message, options, cancellationToken);
    }
    
    public async Task SubscribeToCancelFileEvent(Func<CancelFileEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // Unlike most methods here, this one does not check the token before building options; the
        // token is only passed on to Subscribe.
        var options = ScanEvents.GetCancelFileFanoutEventOptions("cancel_file_remediations");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }
    
    /// <summary>
    /// Callers choose the request and response types. The route is not passed in; GetOptions
    /// derives it from the message's runtime type.
    /// </summary>
    public async Task<TResponse> PublishRpc<T, TResponse>(T message, CancellationToken cancellationToken = default)
        where T : EventBusInternalMessage
        where TResponse : RpcResponse, new()
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = GetOptions(message);
        return await EventBus.PublishRpc<T, TResponse>(message, options, cancellationToken);
    }

    /// <summary>
    /// The switch matches on the runtime type's simple name, so a derived type with a different
    /// name, or any type not listed, throws ArgumentOutOfRangeException. The three per-protocol
    /// cases cast the message to read StorageProtocolType and use EventBusOptions.RpcLongTimeout.
    /// For example, a RemediationActionPreProcessRpcEvent with protocol X goes to the queue
    /// "remediation_action_preprocess_X_queue". Two cases map to keys that differ from their type
    /// names ("GetSingleScanInstanceEvent", "GetSingleWorkflowEvent").
    /// </summary>
    private static EventBusOptions GetOptions(EventBusInternalMessage message) =>
        message.GetType().Name switch
        {
            nameof(GetSingleScanInstanceRpcEvent) => RemediationsEvents.GetOptions("GetSingleScanInstanceEvent"),
            nameof(GetObjectInformationRpcEvent) => RemediationsEvents.GetDirectEventBusOptions(
                $"get_object_information_{((GetObjectInformationRpcEvent)message).StorageProtocolType}_queue",
                "remediations_to_remediations_sdk",
                $"get_object_information_{((GetObjectInformationRpcEvent)message).StorageProtocolType}",
                EventBusOptions.RpcLongTimeout),
            nameof(RemediationActionPreProcessRpcEvent) => RemediationsEvents.GetDirectEventBusOptions(
                $"remediation_action_preprocess_{((RemediationActionPreProcessRpcEvent)message).StorageProtocolType}_queue",
                "remediations_to_remediations_sdk",
                $"remediation_action_preprocess_{((RemediationActionPreProcessRpcEvent)message).StorageProtocolType}",
                EventBusOptions.RpcLongTimeout),
            nameof(RemediationActionPostProcessRpcEvent) => RemediationsEvents.GetDirectEventBusOptions(
                $"remediation_action_postprocess_{((RemediationActionPostProcessRpcEvent)message).StorageProtocolType}_queue",
                "remediations_to_remediations_sdk",
                $"remediation_action_postprocess_{((RemediationActionPostProcessRpcEvent)message).StorageProtocolType}",
                EventBusOptions.RpcLongTimeout),
            nameof(StorageDbQueryEvent) => RemediationsEvents.GetOptions(nameof(StorageDbQueryEvent)),
            nameof(GetSingleWorkflowRpcEvent) => RemediationsEvents.GetOptions("GetSingleWorkflowEvent"),
            nameof(AccountDbQueryEvent) => RemediationsEvents.GetOptions(nameof(AccountDbQueryEvent)),
            _ => throw new ArgumentOutOfRangeException(nameof(message))
        };
    
    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // Like SubscribeToCancelFileEvent, this method skips the up-front cancellation check and
        // uses fanout options, here built with "reconfigure_telemetry_remediation".
        var options = RemediationsEvents.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_remediation");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = RemediationsEvents.GetOptions("GetTelemetryConfigEvent");
        // The request is created here with TenantId set to string.Empty, so the caller supplies
        // nothing but the token.
        return await EventBus.PublishRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(new GetTelemetryConfigRpcEvent { TenantId = string.Empty }, options, cancellationToken);
    }

    /// <summary>
    /// Here the token has no default value, so every caller must pass one.
    /// </summary>
    public async Task SubscribeToObjectNotScannedEvent(Func<ObjectNotScannedEvent, CancellationToken, Task> objectNotScannedEventHandler, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryToRemediationEvents.GetOptions(nameof(ObjectNotScannedEvent));
        await EventBus.Subscribe(options, objectNotScannedEventHandler, cancellationToken);
    }
}
