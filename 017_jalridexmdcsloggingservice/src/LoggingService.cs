/*
 * Handles the logging side of the event bus. OnStarted subscribes one handler per event type. Each
 * handler opens its own dependency-injection scope, sets the tenant from the incoming event, then
 * calls a scoped log, external-logger or telemetry service. Handlers that answer RPCs log a
 * LogOperationException through the static Serilog logger and turn it into a Failed response
 * carrying a localization key and message; any other exception leaves the handler. The class keeps
 * no per-event state, so each event's tenant setup happens inside that event's own scope.
 */
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
namespace jalridex.mdcs.logging.service;

public sealed class LoggingService : ILoggingService
{
    /// <summary>
    /// Handlers resolve their scoped services from a new scope per event instead of holding them as
    /// fields.
    /// </summary>
    IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusService _eventBusService;

    public LoggingService(
        IEventBusService eventBusService,
        IServiceScopeFactory serviceScopeFactory) {
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    /// <summary>
    /// Registers the seven handlers one after another, awaiting each before the next. A token that
    /// is already cancelled throws before any subscription is made.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default) {
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBusService
            .SubscribeToAddLogEvent(AddLogEventHandler, cancellationToken);
        await _eventBusService
            .SubscribeToRetrieveLogsRpcEvent(RetrieveLogsRpcEventHandler, cancellationToken);
        await _eventBusService
            .SubscribeToCleanupLogsRpcEvent(CleanupLogsRpcEventHandler, cancellationToken);
        await _eventBusService
            .SubscribeToModifyExternalLoggerRpcEvent(ModifyExternalLoggerRpcEventHandler, cancellationToken);
        await _eventBusService
            .SubscribeToRetrieveExternalLoggersRpcEvent(RetrieveExternalLoggersRpcEventHandler, cancellationToken);
        await _eventBusService
            .SubscribeToGetExternalLoggerRpcEvent(GetExternalLoggerRpcEventHandler, cancellationToken);
        await _eventBusService
            .SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler, cancellationToken);
    }

    /// <summary>
    /// Writes one incoming log entry for the event's tenant and returns nothing. A
    /// LogOperationException is written to the static Serilog logger instead of being rethrown; any
    /// other exception propagates out of the handler.
    /// </summary>
    private async Task AddLogEventHandler(AddLogEvent addLogEvent, CancellationToken cancellationToken) {
        cancellationToken.ThrowIfCancellationRequested();
        try {
            using var scope = _serviceScopeFactory.CreateScope();
            ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            ILoggerService logsManagerService = scope.ServiceProvider.GetRequiredService<ILoggerService>();

            // The tenant is set before Log runs, so the write happens after the event's tenant is
            // applied in this scope.
            tenantProvider.ConfigureFromEvent(addLogEvent);
            await logsManagerService.Log(addLogEvent.LogEntry, cancellationToken);
        }
        catch (LogOperationException logException) {
            var entry = addLogEvent.LogEntry.GetLogInfo();
            // The entry's template is appended to a fixed prefix, and its data objects are passed
            // as the template's property values, so the failure record keeps the original log
            // text. For example, a template "User {Id} logged in" becomes "Failed to create log
            // User {Id} logged in".
            Serilog.Log.Error(logException, $"Failed to create log " + entry.Template, entry.DataObjects);
        }
    }

    /// <summary>
    /// Returns one page of audit logs plus the total count of logs matching the same filter. On
    /// LogOperationException the response is Failed and sets no Entries or TotalCount.
    /// </summary>
    private async Task<RetrieveLogsRpcResponse> RetrieveLogsRpcEventHandler(
        RetrieveLogsRpcEvent retrieveLogsRpcEvent,
        CancellationToken cancellationToken) {
        cancellationToken.ThrowIfCancellationRequested();

        try {
            using var scope = _serviceScopeFactory.CreateScope();
            ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            ILogsManagerService logsManagerService = scope.ServiceProvider.GetRequiredService<ILogsManagerService>();
            tenantProvider.ConfigureFromEvent(retrieveLogsRpcEvent);
            // A second scope, with its own tenant provider and manager, lets the page query and
            // the count query run at the same time without sharing scoped instances. Both scopes
            // are configured from the same event, so they target the same tenant.
            using var scopeForCount = _serviceScopeFactory.CreateScope();
            ITenantProvider tenantProvider2 = scopeForCount.ServiceProvider.GetRequiredService<ITenantProvider>();
            ILogsManagerService logsManagerService2 = scopeForCount.ServiceProvider.GetRequiredService<ILogsManagerService>();
            tenantProvider2.ConfigureFromEvent(retrieveLogsRpcEvent);

            var logsTask = logsManagerService.GetLogs(
                retrieveLogsRpcEvent.StartIndex, retrieveLogsRpcEvent.Count, retrieveLogsRpcEvent.AuditLogFilter, cancellationToken);
            var totalCountTask = logsManagerService2.GetTotalCount(retrieveLogsRpcEvent.AuditLogFilter, cancellationToken);

            // Both queries are already started before this await, so they overlap. If either
            // fails, awaiting WhenAll rethrows its exception into the catch below; the two awaits
            // after it only read results that are already finished.
            await Task.WhenAll([logsTask, totalCountTask]);

            var logs = await logsTask;
            var totalCount = await totalCountTask;

            // Each SerilogLog row is converted to its RPC message form, keeping the order returned
            // by GetLogs.
            var retrieveLogResponseMessages = logs.Select(SerilogLogConverter.ToSerilogLogRpcMessage).ToList();

            return new RetrieveLogsRpcResponse {
                Entries = retrieveLogResponseMessages,
                TotalCount = totalCount
            };
        }
        catch (LogOperationException logException) {
            Serilog.Log.Error(logException, $"Failed to retrieve logs from db");
            return new RetrieveLogsRpcResponse {
                Result = RetrieveLogsRpcResponse.ResultType.Failed,
                ResponseMessage = UiLocalizationMessage.FailedToRetrieveLogsFromDatabase,
                ResponseKey = UiLocalizationKey.FailedToRetrieveLogsFromDatabase
            };
        }
    }
    private async Task<RpcResponse> CleanupLogsRpcEventHandler(
        CleanupLogsRpcEvent cleanupLogsRpcEvent,
        CancellationToken cancellationToken) {
        cancellationToken.ThrowIfCancellationRequested();
        try {
            using var scope = _serviceScopeFactory.CreateScope();
            ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            ILogsManagerService logsManagerService = scope.ServiceProvider.GetRequiredService<ILogsManagerService>();
            tenantProvider.ConfigureFromEvent(cleanupLogsRpcEvent);
            var totalLogsDeleted = await logsManagerService.DeleteOlderLogs(cleanupLogsRpcEvent.DeleteOlderThanDate, cancellationToken);
            // A count of zero or less is still reported as success, just without a message. For
            // example, 25 deleted rows give the message "Cleaned up audit history by removing 25
            // logs".
            var response = totalLogsDeleted <= 0 ? new RpcResponse {
                Result = RpcResponse.ResultType.Successful
            } : new RpcResponse {
                Result = RpcResponse.ResultType.Successful,
                ResponseMessage = $"Cleaned up audit history by removing {totalLogsDeleted} logs"
            };
            return response;
        }
        catch (LogOperationException logException) {
            // The same text goes to the error log and back to the caller. It includes the
            // requested cutoff date, formatted by the current culture.
            var message = $"Failed to delete logs older than {cleanupLogsRpcEvent.DeleteOlderThanDate}";
            Serilog.Log.Error(logException, message);
            return new RpcResponse {
                Result = RpcResponse.ResultType.Failed,
                ResponseMessage = message,
            };
        }
    }
    /// <summary>
    /// Applies an add, update, status-update or delete to an external logger configuration, chosen
    /// by the event's OperationType, and returns the manager's response unchanged.
    /// </summary>
    private async Task<ModifyExternalLoggerRpcResponse> ModifyExternalLoggerRpcEventHandler(
       ModifyExternalLoggerRpcEvent modifyExternalLoggerRpcEvent,
       CancellationToken cancellationToken) {
        cancellationToken.ThrowIfCancellationRequested();
        try {
            using var scope = _serviceScopeFactory.CreateScope();
            ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            IExternalLoggerManagerService externalLoggerManagerService = scope.ServiceProvider.GetRequiredService<IExternalLoggerManagerService>();
            IEventBusTenantProvider eventBusTenantProvider = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
            tenantProvider.ConfigureFromEvent(modifyExternalLoggerRpcEvent);

            var externalLoggerConfig = ExternalLoggerConfigConverter.ConvertFromRpcMessage(modifyExternalLoggerRpcEvent);
            // The tenant's cached logger is cleared before the operation runs, so it is cleared
            // even when the operation then fails or the operation type is unknown.
            SerilogLoggerCache.ClearTenantLogger(eventBusTenantProvider.TenantId);

            // An OperationType outside the four cases throws ArgumentException. The catch below
            // does not handle it, so it leaves the handler instead of producing a Failed response.
            ModifyExternalLoggerRpcResponse response = modifyExternalLoggerRpcEvent.OperationType switch {
                ExternalLoggerOperationType.Add =>
                    await externalLoggerManagerService.Add(externalLoggerConfig, cancellationToken),
                ExternalLoggerOperationType.Update =>
                    await externalLoggerManagerService.Update(externalLoggerConfig, cancellationToken),
                ExternalLoggerOperationType.UpdateStatus =>
                    await externalLoggerManagerService.UpdateStatus(externalLoggerConfig, cancellationToken),
                ExternalLoggerOperationType.Delete =>
                    await externalLoggerManagerService.Delete(externalLoggerConfig, cancellationToken),
                _ => throw new ArgumentException("OperationType property is out of range.")
            };
            return response;
        }
        catch (LogOperationException logException) {
            // OperationType is logged as a structured property. The Failed response uses the
            // add-failure key and message for every operation type.
            Serilog.Log.Error(logException, "Failed to {OperationType} external logger configuration", modifyExternalLoggerRpcEvent.OperationType);
            return new ModifyExternalLoggerRpcResponse {
                Result = ModifyExternalLoggerRpcResponse.ResultType.Failed,
                ResponseKey = UiLocalizationKey.FailedToAddExternalLogger,
                ResponseMessage = UiLocalizationMessage.FailedToAddExternalLogger,
            };
        }
    }
    /// <summary>
    /// Lists all external logger configurations for the event's tenant. An empty result gives an
    /// empty Entries list, and the success response leaves Result at its default.
    /// </summary>
    private async Task<RetrieveExternalLoggersRpcResponse> RetrieveExternalLoggersRpcEventHandler(
       RetrieveExternalLoggersRpcEvent retrieveExternalLoggersRpcEvent,
       CancellationToken cancellationToken) {
        cancellationToken.ThrowIfCancellationRequested();

        try {
            using var scope = _serviceScopeFactory.CreateScope();
            ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            IExternalLoggerManagerService externalLoggerManagerService = scope.ServiceProvider.GetRequiredService<IExternalLoggerManagerService>();

            tenantProvider.ConfigureFromEvent(retrieveExternalLoggersRpcEvent);

            IEnumerable<ExternalLogger> loggersConfigs = await externalLoggerManagerService.GetAll(cancellationToken);

            return new RetrieveExternalLoggersRpcResponse {
                Entries = loggersConfigs.Select(ExternalLoggerConfigConverter.ConvertToRpcMessage).ToList(),

            };
        }
        catch (LogOperationException logException) {
            Serilog.Log.Error(logException, $"Failed to retrieve external loggers configurations from db");
            return new RetrieveExternalLoggersRpcResponse {
                Result = RetrieveExternalLoggersRpcResponse.ResultType.Failed,
                ResponseMessage = UiLocalizationMessage.FailedToRetrieveExternalLoggersConfigsFromDatabase,
                ResponseKey = UiLocalizationKey.FailedToRetrieveExternalLoggersConfigsFromDatabase
            };
        }
    }
    /// <summary>
    /// Looks up one external logger by ID through the repository directly, not the manager service.
    /// Unlike the other handlers, it does not check the token before starting.
    /// </summary>
    private async Task<GetExternalLoggerRpcResponse> GetExternalLoggerRpcEventHandler(
    GetExternalLoggerRpcEvent getExternalLoggerRpcEvent,
    CancellationToken cancellationToken) {
        try {
            using var scope = _serviceScopeFactory.CreateScope();

            ITenantProvider tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            IExternalLoggerRepository externalLoggerRepository = scope.ServiceProvider.GetRequiredService<IExternalLoggerRepository>();
            tenantProvider.ConfigureFromEvent(getExternalLoggerRpcEvent);

            ExternalLogger? externalLogger = await externalLoggerRepository.GetById(getExternalLoggerRpcEvent.ExternalLoggerId, cancellationToken);
            // A missing ID gets a Failed response with its own retrieve-failure key, separate from
            // the database-failure key used in the catch.
            if (externalLogger is null) {
                return new GetExternalLoggerRpcResponse {
                    Result = GetExternalLoggerRpcResponse.ResultType.Failed,
                    ResponseKey = UiLocalizationKey.FailedToRetrieveExternalLogger,
                    ResponseMessage = UiLocalizationMessage.FailedToRetrieveExternalLogger
                };
            }
            return new GetExternalLoggerRpcResponse {
                ExternalLogger = ExternalLoggerConfigConverter.ConvertToRpcMessage(externalLogger)
            };
        }
        catch (LogOperationException logException) {
            Serilog.Log.Error(logException, $"Failed to retrieve external loggers configurations from db");
            return new GetExternalLoggerRpcResponse {
                Result = GetExternalLoggerRpcResponse.ResultType.Failed,
                ResponseMessage = UiLocalizationMessage.FailedToRetrieveExternalLoggersConfigsFromDatabase,
                ResponseKey = UiLocalizationKey.FailedToRetrieveExternalLoggersConfigsFromDatabase
            };
        }
    }
    /// <summary>
    /// Applies the telemetry settings carried by the event for its tenant. The method is not async,
    /// so any exception from resolving services, setting the tenant or Reconfigure is thrown
    /// straight to the caller instead of being returned in a faulted task; there is no catch here.
    /// </summary>
    private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken) {
        cancellationToken.ThrowIfCancellationRequested();

        // The scope is disposed when the method returns, which is after Reconfigure has finished,
        // because the work is synchronous.
        using var scope = _serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var telemetryManager = scope.ServiceProvider.GetRequiredService<IMdssTelemetryManager>();

        tenantProvider.ConfigureFromEvent(request);
        telemetryManager.Reconfigure(request.TelemetryConfig);
        return Task.CompletedTask;
    }
}
