/*
 * Sends audit log entries to the event bus as AddLogEvent messages stamped with the current tenant
 * id. Older models entries are first converted to LogMessageDto and then take the same path: get a
 * bus instance, look up the AddLog options, publish. Publish failures are caught and written to
 * Serilog with the entry's category, type and details instead of being rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.api.gateway;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdcs.logging.client;

public class LogService
{
    private readonly IEventBusFactory _eventBusFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    protected LogService(IEventBusFactory eventBusFactory,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventBusFactory = eventBusFactory ?? throw new ArgumentNullException(nameof(eventBusFactory));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    /// <summary>
    /// The older services build jalridex.mdcs.models audit entries; they travel as LogMessageDto.
    /// </summary>
    protected Task PublishAddLogEvent(jalridex.mdcs.models.AuditLog log, CancellationToken cancellationToken) =>
        PublishAddLogEvent(log.ToLogMessageDto(), cancellationToken);

    protected async Task PublishAddLogEvent(LogMessageDto log, CancellationToken cancellationToken)
    {
        // This check sits outside the try, so an already cancelled token throws instead of being
        // logged as a publish failure.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var instance = _eventBusFactory.GetEventBusInstance();
            var options = LoggingEvents.GetOptions(LoggingEvents.AddLog);

            await instance.Publish(new AddLogEvent
            {
                LogEntry = log,
                TenantId = _eventBusTenantProvider.TenantId
            }, options, cancellationToken);
        }
        catch (Exception ex)
        {
            var logInfo = log.GetLogInfo();
            Log.Error(ex, $"Failed to publish log event for log {logInfo.Template}", (object[])logInfo.DataObjects);
        }
    }
}
