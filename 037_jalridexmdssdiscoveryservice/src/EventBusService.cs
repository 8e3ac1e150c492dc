/*
 * Forwards discovery-related messages to the inherited EventBus as one-way publishes,
 * request/response RPC publishes, or subscriptions that hand incoming messages to a
 * caller-supplied callback. Most methods build their bus options with DiscoveryEvents.GetOptions
 * from a string key. The rest use direct options with explicit queue and routing names, fanout
 * options, or priority-based options. Every method except SubscribeToReconfigureTelemetryEvent
 * checks the cancellation token before it touches the bus. Where a method opens a trace span with
 * using var, the span stays open until the awaited bus call returns.
 */
using System.Diagnostics.CodeAnalysis;

using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Manages event subscriptions and publishing for processes involved in the Discovery workflow.
/// </summary>
/// <remarks>
/// Inherits from the <see cref="EventBusServiceBase"/> class to subscribe and publish events.
/// </remarks>
[ExcludeFromCodeCoverage(Justification = "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. Tested indirectly via integration.")]
public sealed class EventBusService(
    IEventBusFactory eventBusFactory,
    ITraceService traceService) : EventBusServiceBase(eventBusFactory), IEventBusService, IAsyncDisposable, IGetTelemetryEventBusService
{
    /// <inheritdoc />
    public async Task RePublishStartDiscoveryEvent(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before the span is started, so a cancelled call opens no trace
        // span.
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(RePublishStartDiscoveryEvent));
        // The options key matches the one SubscribeToStartDiscoveryEvent subscribes with, so the
        // message is published with the options that subscription reads from.
        var options = DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent));

        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task PublishRequestDiscoveryEvent(RequestDiscoveryEvent message, CancellationToken cancellationToken = default)
    {
        // Unlike most methods here, the span is started before the cancellation check, so a
        // cancelled call still opens and closes a span.
        using var tracer = traceService.StartActiveSpan(nameof(PublishRequestDiscoveryEvent));
        cancellationToken.ThrowIfCancellationRequested();
        // The route depends on the message's storage protocol type. For a protocol type that
        // formats as "P", the routing key is "request_discovery_P" and the queue is
        // "request_discovery_P_queue", both under the fixed name "discovery_storage_discovery".
        // Each protocol therefore gets its own route.
        var routingKeyPrefix = $"request_discovery_{message.DiscoveryInformation.StorageProtocolType}";
        var options = DiscoveryEvents.GetDirectEventBusOptions($"{routingKeyPrefix}_queue", "discovery_storage_discovery", routingKeyPrefix);

        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task PublishObjectNotScannedEvent(ObjectNotScannedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // No trace span is opened here, unlike the neighbouring publishes.
        var options = DiscoveryEvents.GetOptions(nameof(ObjectNotScannedEvent));

        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowEvent(GetSingleWorkflowRpcEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The key is a string literal rather than nameof(GetSingleWorkflowRpcEvent), so renaming
        // the message class does not change the options used.
        var options = DiscoveryEvents.GetOptions("GetSingleWorkflowEvent");

        // The awaited task completes with the typed response produced by whichever handler answers
        // this RPC.
        return await EventBus.PublishRpc<GetSingleWorkflowRpcEvent, GetSingleWorkflowResponse>(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<GetScanWorkflowSnapshotsFromScanRpcResponse> PublishGetScanWorkflowSnapshotsFromScanEvent(GetScanWorkflowSnapshotsFromScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(GetScanWorkflowSnapshotsFromScanEvent));
        return await EventBus.PublishRpc<GetScanWorkflowSnapshotsFromScanEvent, GetScanWorkflowSnapshotsFromScanRpcResponse>(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<GenerateObjectDownloadInformationRpcResponse> PublishGenerateDownloadObjectInformationRpcEvent(GenerateDownloadObjectInformationRpcEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(PublishGenerateDownloadObjectInformationRpcEvent));
        var routingKeyPrefix = $"request_object_download_{message.ProtocolType}";
        // This follows the same per-protocol direct route as PublishRequestDiscoveryEvent, but the
        // prefix is request_object_download and the key comes from message.ProtocolType. It is the
        // only call in this class that passes a fourth argument, EventBusOptions.RpcLongTimeout.
        var options = DiscoveryEvents.GetDirectEventBusOptions($"{routingKeyPrefix}_queue", "discovery_storage_discovery", routingKeyPrefix, EventBusOptions.RpcLongTimeout);

        return await EventBus.PublishRpc<GenerateDownloadObjectInformationRpcEvent, GenerateObjectDownloadInformationRpcResponse>(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToOnDemandDiscoveryEvent(Func<OnDemandDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToOnDemandDiscoveryEvent));
        // nameof yields the member's simple name, so the key is the string "OnDemandDiscovery"
        // rather than the value of that member.
        var options = DiscoveryEvents.GetOptions(nameof(DiscoveryEvents.OnDemandDiscovery));

        // The span ends when Subscribe returns, so it does not cover callback invocations that
        // happen after registration.
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToOnDemandFilteredDiscoveryEvent(Func<OnDemandFilteredDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToOnDemandFilteredDiscoveryEvent));
        var options = DiscoveryEvents.GetOptions(nameof(DiscoveryEvents.OnDemandFilteredDiscovery));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task PublishScanCompletedEvent(ScanCompletedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(PublishScanCompletedEvent));

        // This uses a fixed direct route instead of a GetOptions key: queue
        // "scan_completed_queue", name "scan" and routing key "scan_completed".
        var options = DiscoveryEvents.GetDirectEventBusOptions(
            "scan_completed_queue",
            "scan",
            "scan_completed");
        await EventBus.Publish(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToStartDiscoveryEvent(Func<StartDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToStartDiscoveryEvent));
        var options = DiscoveryEvents.GetOptions(nameof(StartDiscoveryEvent));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToFolderDiscoveryEvent(Func<StartDiscoveryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToFolderDiscoveryEvent));
        // This handler receives StartDiscoveryEvent payloads like SubscribeToStartDiscoveryEvent,
        // but subscribes through the StartFolderDiscoveryEvent key, so folder and ordinary start
        // messages share a payload type but not options.
        var options = DiscoveryEvents.GetOptions(nameof(DiscoveryEvents.StartFolderDiscoveryEvent));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToWebHookDiscoveryObjectEvent(Func<WebHookDiscoveryObjectEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToWebHookDiscoveryObjectEvent));
        var options = DiscoveryEvents.GetOptions(nameof(DiscoveryEvents.WebHookDiscoveryObject));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToDiscoveryRequestFinishedEvent(Func<DiscoveryRequestFinishedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToDiscoveryRequestFinishedEvent));
        var options = DiscoveryEvents.GetOptions(nameof(DiscoveryRequestFinishedEvent));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToObjectDiscoveryFinishedEvent(Func<ObjectDiscoveryFinishedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToObjectDiscoveryFinishedEvent));
        var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFinishedEvent));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToObjectDiscoveryFailedEvent(Func<ObjectDiscoveryFailedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToObjectDiscoveryFailedEvent));
        var options = DiscoveryEvents.GetOptions(nameof(ObjectDiscoveryFailedEvent));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToDiscoveryCompletedEvent(Func<DiscoveryCompletedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToDiscoveryCompletedEvent));
        // This is the only method here that builds its options from Events rather than
        // DiscoveryEvents.
        var options = Events.GetOptions(nameof(DiscoveryCompletedEvent));

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToDownloadObjectInformationGenerationRpcEvent(Func<RequestObjectDownloadInformationRpcEvent, CancellationToken, Task<ObjectDownloadInformationRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToDownloadObjectInformationGenerationRpcEvent));
        // The key is a string literal that differs from the callback's message type name
        // RequestObjectDownloadInformationRpcEvent, so it must be kept in step with the publishing
        // side by hand.
        var options = DiscoveryEvents.GetOptions("GenerateDownloadObjectInformationEvent");

        // With SubscribeRpc, the response returned by callbackFunction becomes the reply to the
        // requester, unlike Subscribe, where the callback returns only a Task.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToScanStoppedEvent(Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = traceService.StartActiveSpan(nameof(SubscribeToScanStoppedEvent));
        // Scan-stopped messages are received through fanout options built from the name
        // "stop_discovery_central", not through a GetOptions key.
        var options = ScanEvents.GetScanStoppedFanoutEventOptions("stop_discovery_central");

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<StorageDbQueryRpcResponse> PublishStorageDbQueryRpcEvent(StorageDbQueryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(StorageDbQueryEvent));

        return await EventBus.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<AccountDbQueryRpcResponse> PublishAccountDbQueryRpcEvent(AccountDbQueryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(AccountDbQueryEvent));

        return await EventBus.PublishRpc<AccountDbQueryEvent, AccountDbQueryRpcResponse>(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(DiscoveryEvents.GetScanEvent));
        var response = await EventBus.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(message, options, cancellationToken);

        return response;
    }

    /// <inheritdoc />
    public Task<UpdateScanRpcResponse> PublishUpdateScanRpcEvent(UpdateScanEvent message, CancellationToken cancellationToken = default)
    {
        // The method is not async, so a cancelled token throws directly to the caller instead of
        // producing a faulted task. The bus task is returned unawaited.
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(DiscoveryEvents.UpdateScanEvent));

        return EventBus.PublishRpc<UpdateScanEvent, UpdateScanRpcResponse>(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<ProcessDeltaChangesRpcResponse> PublishProcessDeltaChangesRpcEvent(ProcessDeltaChangesRpcEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(ProcessDeltaChangesRpcEvent));

        return await EventBus.PublishRpc<ProcessDeltaChangesRpcEvent, ProcessDeltaChangesRpcResponse>(message, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToGraphDeltaChangesRpcEvent(Func<GraphDeltaChangesRpcEvent, CancellationToken, Task<GraphDeltaChangesRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(GraphDeltaChangesRpcEvent));
        // Same RPC pattern as SubscribeToDownloadObjectInformationGenerationRpcEvent, but without
        // a trace span.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // This is the only method without a cancellation check; an already-cancelled token goes
        // straight into Subscribe.
        var options = DiscoveryEvents.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_discovery");

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    /// <inheritdoc />
    public async Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions("GetTelemetryConfigEvent");

        // Callers pass no message; each request is built here with TenantId set to string.Empty.
        return await EventBus.PublishRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(
            new GetTelemetryConfigRpcEvent { TenantId = string.Empty }, options, cancellationToken);
    }

    /// <inheritdoc />
    public async Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent objectReadyForScanEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The options depend on the message's MessagePriority, so messages with different
        // priorities can take different routes. This method's token has no default value, unlike
        // the others.
        var options = DiscoveryEvents.GetObjectReadyForScanOptions(objectReadyForScanEvent.MessagePriority);

        await EventBus.Publish(objectReadyForScanEvent, options, cancellationToken);
    }

    /// <inheritdoc />
    public Task PublishTriggerStatisticsOrchestrationEvent(TriggerStatisticsOrchestrationEvent message, CancellationToken cancellationToken = default)
    {
        // As with PublishUpdateScanRpcEvent, cancellation throws synchronously here and the
        // publish task is returned without awaiting.
        cancellationToken.ThrowIfCancellationRequested();
        var options = DiscoveryEvents.GetOptions(nameof(TriggerStatisticsOrchestrationEvent));

        return EventBus.Publish(message, options, cancellationToken);
    }
}
