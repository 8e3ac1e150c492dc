/*
 * Each Subscribe method registers a callback for one message type. Log additions and telemetry
 * reconfiguration take callbacks that return only Task, while the RPC events take callbacks that
 * return a typed response. PublishGetTelemetryConfigRpcEvent is the only outgoing call, and it
 * awaits the telemetry config response.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.service;

/// <summary>
/// The logging service's subscriptions and its telemetry config request on the bus.
/// </summary>
public interface IEventBusService
{
    Task SubscribeToAddLogEvent(Func<AddLogEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToRetrieveLogsRpcEvent(Func<RetrieveLogsRpcEvent, CancellationToken, Task<RetrieveLogsRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToCleanupLogsRpcEvent(Func<CleanupLogsRpcEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToModifyExternalLoggerRpcEvent(Func<ModifyExternalLoggerRpcEvent, CancellationToken, Task<ModifyExternalLoggerRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToRetrieveExternalLoggersRpcEvent(Func<RetrieveExternalLoggersRpcEvent, CancellationToken, Task<RetrieveExternalLoggersRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    Task SubscribeToGetExternalLoggerRpcEvent(Func<GetExternalLoggerRpcEvent, CancellationToken, Task<GetExternalLoggerRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);

    /// <summary>
    /// The two telemetry types are fully qualified because they come from jalridex.mdss.eventbus,
    /// not from the imported common namespace.
    /// </summary>
    Task SubscribeToReconfigureTelemetryEvent(Func<jalridex.mdss.eventbus.ReconfigureTelemetryEvent, CancellationToken, Task> callbackFunction, CancellationToken cancellationToken = default);

    Task<jalridex.mdss.eventbus.GetTelemetryConfigRpcResponse> PublishGetTelemetryConfigRpcEvent(CancellationToken cancellationToken = default);
}
