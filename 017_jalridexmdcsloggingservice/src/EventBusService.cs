namespace jalridex.mdcs.logging.service;

using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

/// <summary>
/// Logging's event bus wrapper.
///
/// Extends <see cref="EventBusServiceBase"/> so the shared subscription and
/// publish scaffolding lives in one place. This file adds the logging-specific
/// methods: subscribing to log events and requesting the telemetry configuration.
///
/// This class does no business logic of its own: every method either
/// looks up an event definition and forwards it to <c>EventBus</c>,
/// or registers a supplied callback with the bus.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "Pure infrastructure delegation — subscribes/publishes to EventBus with no business logic. Tested indirectly via integration.")]
internal sealed class EventBusService : EventBusServiceBase, IEventBusService
{
    public EventBusService(IEventBusFactory eventBusFactory) : base(eventBusFactory)
    {
    }

    public async Task SubscribeToAddLogEvent(
        Func<AddLogEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        // Throws OperationCanceledException before any lookup, so an already-cancelled token never
        // registers a handler. The other methods here follow the same order.
        cancellationToken.ThrowIfCancellationRequested();

        // The key must match an event name defined in LoggingEvents.
        var addLogEventOptions = LoggingEvents.GetOptions("AddLog");

        // fire-and-forget subscription: callers supply the handler and cancellation, no response needed.
        await EventBus.Subscribe<AddLogEvent>(
            addLogEventOptions,
            callbackFunction,
            cancellationToken);
    }

    public async Task SubscribeToRetrieveLogsRpcEvent(
        Func<RetrieveLogsRpcEvent, CancellationToken, Task<RetrieveLogsRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var retrieveLogsEventOptions = LoggingEvents.GetOptions("RetrieveLogs");

        // RPC subscription: handler returns a response that is forwarded back to the caller over the bus.
        await EventBus.SubscribeRpc<RetrieveLogsRpcEvent, RetrieveLogsRpcResponse>(
            retrieveLogsEventOptions,
            callbackFunction,
            cancellationToken);
    }

    public async Task SubscribeToCleanupLogsRpcEvent(
        Func<CleanupLogsRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var cleanupLogsEventOptions = LoggingEvents.GetOptions("CleanupLogs");

        // Cleanup replies with the plain RpcResponse type rather than an event-specific response,
        // so the handler can only report the outcome and carries no payload type of its own.
        await EventBus.SubscribeRpc<CleanupLogsRpcEvent, RpcResponse>(
            cleanupLogsEventOptions,
            callbackFunction,
            cancellationToken);
    }

    public async Task SubscribeToModifyExternalLoggerRpcEvent(
        Func<ModifyExternalLoggerRpcEvent, CancellationToken, Task<ModifyExternalLoggerRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var modifyExternalLoggerEventOptions = LoggingEvents.GetOptions("ModifyExternalLogger");

        // RPC subscription: handler returns a response that is forwarded back to the caller over the bus.
        await EventBus.SubscribeRpc<ModifyExternalLoggerRpcEvent, ModifyExternalLoggerRpcResponse>(
            modifyExternalLoggerEventOptions,
            callbackFunction,
            cancellationToken);
    }

    public async Task SubscribeToRetrieveExternalLoggersRpcEvent(
        Func<RetrieveExternalLoggersRpcEvent, CancellationToken, Task<RetrieveExternalLoggersRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var retrieveExternalLoggersEventOptions = LoggingEvents.GetOptions("RetrieveExternalLoggers");

        // RPC subscription: handler returns a response that is forwarded back to the caller over the bus.
        await EventBus.SubscribeRpc<RetrieveExternalLoggersRpcEvent, RetrieveExternalLoggersRpcResponse>(
            retrieveExternalLoggersEventOptions,
            callbackFunction,
            cancellationToken);
    }

    public async Task SubscribeToGetExternalLoggerRpcEvent(
        Func<GetExternalLoggerRpcEvent, CancellationToken, Task<GetExternalLoggerRpcResponse>> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var getExternalLoggerEventOptions = LoggingEvents.GetOptions("GetExternalLogger");

        // RPC subscription: handler returns a response that is forwarded back to the caller over the bus.
        await EventBus.SubscribeRpc<GetExternalLoggerRpcEvent, GetExternalLoggerRpcResponse>(
            getExternalLoggerEventOptions,
            callbackFunction,
            cancellationToken);
    }

    /// <summary>
    /// Telemetry reconfiguration is a shared broadcast, so its options come from the common
    /// eventbus catalogue rather than LoggingEvents.
    /// </summary>
    public async Task SubscribeToReconfigureTelemetryEvent(
        Func<jalridex.mdss.eventbus.ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction,
        CancellationToken cancellationToken = default)
    {
        // The consumer group name is specific to logging and is given apart from the event, so
        // this subscription joins its own group on the fanout event. Renaming it changes which
        // group receives the broadcasts.
        var eventOptions = jalridex.mdss.eventbus.Events.GetReconfigureTelemetryFanoutEventOptions(
            consumerGroupName: "reconfigure_telemetry_logging");
        await EventBus.Subscribe<jalridex.mdss.eventbus.ReconfigureTelemetryEvent>(eventOptions, callbackFunction, cancellationToken);
    }

    public async Task<jalridex.mdss.eventbus.GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The telemetry config request is defined in the shared Events catalogue, not
        // LoggingEvents, so the key must match a name there.
        var options = jalridex.mdss.eventbus.Events.GetOptions(
            "GetTelemetryConfigEvent");

        // Waits for the reply and returns it to the caller unchanged; the same token is handed to
        // the publish call.
        return await EventBus.PublishRpc<
                jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent,
                jalridex.mdss.eventbus.GetTelemetryConfigRpcResponse>(
            new jalridex.mdss.eventbus.GetTelemetryConfigRpcEvent { TenantId = string.Empty },
            options,
            cancellationToken);
    }
}
