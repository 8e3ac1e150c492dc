/*
 * Connects the scanning service to the event bus by looking up bus options under a fixed key from
 * one of several option helpers, then handing a message or callback to the bus's Publish,
 * PublishRpc, Subscribe or SubscribeRpc. Publish methods send a message and return nothing,
 * PublishRpc methods await and return a typed reply, Subscribe methods register a handler, and
 * SubscribeRpc methods register a handler whose returned response answers each request. One class
 * implements five service interfaces, so callers in different roles share one instance and its
 * trace service. Most methods check the cancellation token first, and many open a trace span that
 * stays open until the awaited bus call finishes. Apart from the trace service, the class holds no
 * state of its own, so its methods can be called in any order.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdcs.scanning.service;

/// <summary>
/// The attribute keeps every member of this class out of code coverage results, so coverage figures
/// never reflect changes made here.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. Tested indirectly via integration.")]
internal sealed class EventBusService : EventBusServiceBase, IEventBusService, ILoadBalancerEventBusService, IScanPoolEventBusService, IScanInstanceEventBusService
{
    /// <summary>
    /// The only field this class adds; it is used just to open trace spans.
    /// </summary>
    private readonly ITraceService _traceService;

    /// <summary>
    /// The factory goes only to the base constructor; this class itself keeps just the trace
    /// service.
    /// </summary>
    public EventBusService(IEventBusFactory eventBusFactory, ITraceService traceService) : base(eventBusFactory)
    {
        this._traceService = traceService;
    }

    public async Task PublishObjectScannedEvent(ObjectScannedEvent message,
        CancellationToken cancellationToken = default)
    {
        // The token is checked before the span and the log call, so a call that is already
        // cancelled throws without leaving a span or a log entry.
        cancellationToken.ThrowIfCancellationRequested();

        // A using declaration disposes the span when the method exits, after the publish completes
        // or throws, so the span's duration includes the bus call.
        using var tracer = _traceService.StartActiveSpan(nameof(PublishObjectScannedEvent));
        // The options depend on message.MessagePriority, so two ObjectScannedEvents with different
        // priorities can be published with different options.
        var options = ScanningEvents.GetObjectScannedOptions(message.MessagePriority);
        // The message Id is logged under the RequestID property; this is the only log call in the
        // class.
        Log.Information("(ObjectScannedEvent) Send event with request ID {RequestID}", message.Id);
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishObjectReadyForScanEvent(ObjectReadyForScanEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The options are chosen by priority, and receivers register through the separate High,
        // Medium and Low subscribe methods further down; this publish opens no span.
        var options = ScanningEvents.GetObjectReadyForScanOptions(message.MessagePriority);
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishObjectGetScanInstanceResultEvent(ObjectGetScanInstanceResultEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(PublishObjectGetScanInstanceResultEvent));
        // SubscribeToObjectGetScanInstanceResultEvent uses the same key, so both sides read their
        // options from one entry.
        var options = ScanningEvents.GetOptions("ObjectGetScanInstanceResultEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task PublishRetrieveArchiveResultsEvent(RetrieveArchiveResultsEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // SubscribeToRetrieveArchiveResultsEvent uses this key too, so a change to the key affects
        // both publishing and receiving.
        var options = ScanningEvents.GetOptions("RetrieveArchiveResults");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task<ObjectDownloadInformationRpcResponse> PublishDownloadInformationGenerationRpcEvent(
        RequestObjectDownloadInformationRpcEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(PublishDownloadInformationGenerationRpcEvent));
        var options = ScanningEvents.GetOptions("GenerateDownloadObjectInformationEvent");
        // PublishRpc waits for a reply of the stated response type, and the token is passed by
        // parameter name.
        var response = await EventBus.PublishRpc<RequestObjectDownloadInformationRpcEvent, ObjectDownloadInformationRpcResponse>(
            message,
            options,
            cancellationToken: cancellationToken);

        // The reply is returned unchanged, with no null check or mapping, so callers must handle
        // whatever the bus returns.
        return response;
    }

    public async Task<GetSingleWorkflowResponse> PublishGetSingleWorkflowEvent(GetSingleWorkflowRpcEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(PublishGetSingleWorkflowEvent));
        var options = ScanningEvents.GetOptions("GetSingleWorkflowEvent");
        // This is the same request-and-reply pattern as the download-information call, under the
        // GetSingleWorkflowEvent key.
        var response = await EventBus.PublishRpc<GetSingleWorkflowRpcEvent, GetSingleWorkflowResponse>(message, options, cancellationToken: cancellationToken);

        return response;
    }

    public async Task<GetSingleScanInstanceResponse> PublishGetSingleScanInstanceEvent(GetSingleScanInstanceRpcEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The span covers the whole round trip, because it is disposed only after the awaited
        // reply arrives.
        using var tracer = _traceService.StartActiveSpan(nameof(PublishGetSingleScanInstanceEvent));
        var options = ScanningEvents.GetOptions("GetSingleScanInstanceEvent");
        // The reply type differs from the GetSingleScanInstanceRpcResponse that
        // SubscribeToGetSingleScanInstanceEvent returns, even though both use the same key string.
        var response = await EventBus.PublishRpc<GetSingleScanInstanceRpcEvent, GetSingleScanInstanceResponse>(message, options, cancellationToken: cancellationToken);

        return response;
    }

    public async Task PublishTriggerStatisticsOrchestrationEvent(TriggerStatisticsOrchestrationEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The span wraps a plain publish with no reply, so its duration measures only the hand-off
        // to the bus.
        using var tracer = _traceService.StartActiveSpan(nameof(PublishTriggerStatisticsOrchestrationEvent));
        var options = ScanningEvents.GetOptions("TriggerStatisticsOrchestrationEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task<GetScanEventRpcResponse> PublishGetScanRpcEvent(GetScanEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike the other RPC calls that fetch a single item, this one opens no span.
        var options = ScanningEvents.GetOptions("GetScanEvent");
        var response = await EventBus.PublishRpc<GetScanEvent, GetScanEventRpcResponse>(message, options, cancellationToken: cancellationToken);

        return response;
    }

    public async Task SubscribeToRetrieveArchiveResultsEvent(
        Func<RetrieveArchiveResultsEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("RetrieveArchiveResults");
        // The callback is passed directly to the bus, which calls it with each received event and
        // a token; this method returns once registration completes.
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task PublishProcessRemainingArchiveFilesEvent(ProcessRemainingArchiveFilesEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // PublishProcessRemainingArchiveFilesEvent and
        // SubscribeToProcessRemainingArchiveFilesEvent share this key.
        var options = ScanningEvents.GetOptions("ProcessRemainingArchiveFiles");

        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToProcessRemainingArchiveFilesEvent(Func<ProcessRemainingArchiveFilesEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("ProcessRemainingArchiveFiles");

        // Registration only; any exception from a later callback is raised inside the bus, not
        // here.
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectReadyForScanEventHigh(
        Func<ObjectReadyForScanEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // All three priority subscriptions use this literal span name, so traces cannot tell the
        // High, Medium and Low registrations apart; the span ends when registration returns.
        using var tracer = _traceService.StartActiveSpan("SubscribeToObjectReadyForScanEvent");
        // Only the key differs among the three priority subscriptions, so a caller that wants
        // every tier must call all three methods.
        var options = ScanningEvents.GetOptions("ObjectReadyForScanEventHigh");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectReadyForScanEventMedium(
        Func<ObjectReadyForScanEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("SubscribeToObjectReadyForScanEvent");
        // This is the medium tier, with the same callback type as the other two tiers.
        var options = ScanningEvents.GetOptions("ObjectReadyForScanEventMedium");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectReadyForScanEventLow(
        Func<ObjectReadyForScanEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = _traceService.StartActiveSpan("SubscribeToObjectReadyForScanEvent");
        // This is the low tier, the last of the three priority registrations.
        var options = ScanningEvents.GetOptions("ObjectReadyForScanEventLow");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToObjectGetScanInstanceResultEvent(Func<ObjectGetScanInstanceResultEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(SubscribeToObjectGetScanInstanceResultEvent));
        // This subscription pairs with PublishObjectGetScanInstanceResultEvent, which uses the
        // same key.
        var options = ScanningEvents.GetOptions("ObjectGetScanInstanceResultEvent");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToScanStoppedEvent(
        Func<ScanStoppedEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(SubscribeToScanStoppedEvent));
        // Fanout options come from ScanEvents rather than ScanningEvents, and each fanout
        // subscription in this class passes its own string argument to its options helper.
        var options = ScanEvents.GetScanStoppedFanoutEventOptions("stop_scanning");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToTestScanInstanceEvent(
        Func<TestScanInstanceEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(SubscribeToTestScanInstanceEvent));
        var options = ScanningEvents.GetOptions("TestScanInstanceEvent");
        // SubscribeRpc takes a callback that returns a result, and the RpcResponse it returns is
        // what each request receives back.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task PublishScanInstanceUnavailableEvent(ScanInstanceUnavailableEvent message,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = _traceService.StartActiveSpan(nameof(PublishScanInstanceUnavailableEvent));
        // SubscribeToScanInstanceUnavailableEvent uses the same key, so this service both
        // publishes and registers for this event.
        var options = ScanningEvents.GetOptions("ScanInstanceUnavailableEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToCancelFileEvent(
        Func<CancelFileEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This fanout subscription opens no span, unlike SubscribeToScanStoppedEvent.
        var options = ScanEvents.GetCancelFileFanoutEventOptions("cancel_file_scanning");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task<StorageDbQueryRpcResponse> PublishStorageDbQueryRpcEvent(StorageDbQueryEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The database query is sent as an RPC, and its reply is returned unchanged.
        var options = ScanningEvents.GetOptions("StorageDbQueryEvent");
        var response = await EventBus.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(message, options, cancellationToken: cancellationToken);

        return response;
    }

    public async Task PublishFilePostProcessedEvent(FilePostProcessedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The options come from the Events helper rather than ScanningEvents.
        var options = Events.GetOptions("FilePostProcessedEvent");
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToReconfigureTelemetryEvent(Func<ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        // Unlike most methods here, this one does not check the token first, but the token is
        // still passed to Subscribe.
        var options = Events.GetReconfigureTelemetryFanoutEventOptions("reconfigure_telemetry_scanning");
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToReconfigureEventBusEvent(Func<ReconfigureEventBusEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        var options = Events.GetReconfigureEventBusFanoutEventOptions("reconfigure_eventbus_scanning");
        // As with the telemetry subscription, there is no up-front cancellation check; the fanout
        // options use their own string.
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task<GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = Events.GetOptions("GetTelemetryConfigEvent");
        // The request object is built here, so callers supply only a token; TenantId is set to
        // string.Empty.
        var response = await EventBus.PublishRpc<GetTelemetryConfigRpcEvent, GetTelemetryConfigRpcResponse>(new GetTelemetryConfigRpcEvent { TenantId = string.Empty }, options, cancellationToken: cancellationToken);

        return response;
    }

    public async Task SubscribeToRefreshScanPoolEvent(Func<RefreshScanPoolEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The refresh subscription and the refresh publish use two different keys from
        // ScanningToScanningEvents, unlike the other pairs, which share one key.
        var options = ScanningToScanningEvents.GetOptions("RefreshScanPoolEventSubscribe");

        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task PublishRefreshScanPoolEvent(RefreshScanPoolEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningToScanningEvents.GetOptions("RefreshScanPoolEventPublish");

        // This publish is untraced and sends the caller's message as given.
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToScanInstanceUnavailableEvent(Func<ScanInstanceUnavailableEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("ScanInstanceUnavailableEvent");

        // This subscription matches PublishScanInstanceUnavailableEvent through the shared key.
        await EventBus.Subscribe(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToAddScanInstanceEvent(Func<AddScanInstanceEvent, CancellationToken, Task<AddScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("AddScanInstanceEvent");

        // The Add, Update, Delete, Get and Import scan-instance handlers all follow this pattern,
        // and each callback returns the typed response that answers the request.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToUpdateScanInstanceEvent(Func<UpdateScanInstanceEvent, CancellationToken, Task<UpdateScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("UpdateScanInstanceEvent");

        // This registers the update handler, whose UpdateScanInstanceRpcResponse is sent back as
        // the reply.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteScanInstanceEvent(Func<DeleteScanInstanceEvent, CancellationToken, Task<DeleteScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("DeleteScanInstanceEvent");

        // This registers the delete handler, whose DeleteScanInstanceRpcResponse is the reply.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetSingleScanInstanceEvent(Func<GetSingleScanInstanceEvent, CancellationToken, Task<GetSingleScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("GetSingleScanInstanceEvent");

        // This registers the reply handler for single scan-instance requests under the same key
        // that PublishGetSingleScanInstanceEvent sends on.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetMultipleScanInstancesEvent(Func<GetMultipleScanInstancesEvent, CancellationToken, Task<GetMultipleScanInstancesRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("GetMultipleScanInstanceEvent");

        // The key string used here is passed exactly as written.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToImportScanInstanceEvent(Func<ImportScanInstanceEvent, CancellationToken, Task<ImportScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("ImportScanInstanceEvent");

        // This registers the import handler, whose ImportScanInstanceRpcResponse is the reply.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task PublishScanInstanceUpdatedEvent(ScanInstanceUpdatedEvent message, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("ScanInstanceUpdatedEvent");

        // This publish carries no span and expects no reply.
        await EventBus.Publish(message, options, cancellationToken);
    }

    public async Task SubscribeToAddScanPoolEvent(Func<AddScanPoolEvent, CancellationToken, Task<AddScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("AddScanPoolEvent");

        // The scan-pool handlers mirror the scan-instance ones, each with its own key and typed
        // response.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToUpdateScanPoolEvent(Func<UpdateScanPoolEvent, CancellationToken, Task<UpdateScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("UpdateScanPoolEvent");

        // This registers the update handler for scan pools.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToDeleteScanPoolEvent(Func<DeleteScanPoolEvent, CancellationToken, Task<DeleteScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("DeleteScanPoolEvent");

        // This registers the delete handler for scan pools.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetSingleScanPoolEvent(Func<GetSingleScanPoolEvent, CancellationToken, Task<GetSingleScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("GetSingleScanPoolEvent");

        // This registers the single-pool lookup handler.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToGetMultipleScanPoolsEvent(Func<GetMultipleScanPoolsEvent, CancellationToken, Task<GetMultipleScanPoolsRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("GetMultipleScanPoolsEvent");

        // This registers the handler for multi-pool lookups.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }

    public async Task SubscribeToImportScanPoolEvent(Func<ImportScanPoolEvent, CancellationToken, Task<ImportScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var options = ScanningEvents.GetOptions("ImportScanPoolEvent");

        // This registers the import handler for scan pools, the last of the RPC registrations.
        await EventBus.SubscribeRpc(options, callbackFunction, cancellationToken);
    }
}
