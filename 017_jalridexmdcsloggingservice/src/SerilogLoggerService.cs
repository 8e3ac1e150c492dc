/*
 * Writes a log entry through the current tenant's cached Serilog logger, which is built on first
 * use from the stored external logger configurations. The entry's fields are pushed onto
 * LogContext, so the builder's FromLogContext enrichment adds them to the event, where the
 * PostgreSQL sink fills its LogType, Category and TenantId columns. A new version-7 Guid is
 * attached as Id for each event. The audit level selects the Serilog method, and unknown levels
 * throw.
 */
using System.ComponentModel;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.logging.service;

public sealed class SerilogLoggerService : ILoggerService
{
    private readonly IExternalLoggerManagerService _externalLoggerManagerService;
    private readonly ISerilogLoggerBuilder _serilogLoggerBuilder;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public SerilogLoggerService(IExternalLoggerManagerService externalLoggerManagerService,
        ISerilogLoggerBuilder serilogLoggerBuilder, IEventBusTenantProvider eventBusTenantProvider)
    {
        _externalLoggerManagerService = externalLoggerManagerService;
        _serilogLoggerBuilder = serilogLoggerBuilder;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// The first call for a tenant awaits loading the configurations and building the logger. Later
    /// calls reuse the cached logger, so configuration changes appear only after the cache entry is
    /// cleared.
    /// </summary>
    public async Task Log(LogMessageDto logEntry, CancellationToken cancellationToken = default)
    {
        // Resolve logger per tenant
        var logger = await SerilogLoggerCache.GetOrCreateLogger(_eventBusTenantProvider.TenantId, async () =>
        {
            IEnumerable<ExternalLogger> externalLoggers =
                await _externalLoggerManagerService.GetExternalLoggerConfigurations();
            return _serilogLoggerBuilder.CreateSerilogLogger(externalLoggers);
        }, cancellationToken);
        
        // The enums are cast to int to match the integer columns. Each pushed property is removed
        // when its using scope ends, so it applies only to the event written inside.
        using (Serilog.Context.LogContext.PushProperty("LogType", (int)logEntry.LogType))
        using (Serilog.Context.LogContext.PushProperty("Category", (int)logEntry.Category))
        using (Serilog.Context.LogContext.PushProperty("EventTimestamp", logEntry.TimeStamp))
        using (Serilog.Context.LogContext.PushProperty("UserId", logEntry.UserId))
        using (Serilog.Context.LogContext.PushProperty("UserName", logEntry.UserName))
        using (Serilog.Context.LogContext.PushProperty(@"TenantId", _eventBusTenantProvider.TenantId))
        {
            switch (logEntry.LogAuditLogLevel)
            {
                case AuditLogLevel.Information:
                    // Guid.CreateVersion7 is time-ordered, and each event gets its own Id. Tokens
                    // supply the values for the template's placeholders.
                    logger.ForContext("Id", Guid.CreateVersion7().ToString()).Information(logEntry.LogTemplate.Template,
                        logEntry.LogTemplate.Tokens);
                    break;
                case AuditLogLevel.Debug:
                    logger.ForContext("Id", Guid.CreateVersion7().ToString()).Debug(logEntry.LogTemplate.Template,
                        logEntry.LogTemplate.Tokens);
                    break;
                case AuditLogLevel.Warning:
                    logger.ForContext("Id", Guid.CreateVersion7().ToString()).Warning(logEntry.LogTemplate.Template,
                        logEntry.LogTemplate.Tokens);
                    break;
                case AuditLogLevel.Error:
                    logger.ForContext("Id", Guid.CreateVersion7().ToString()).Error(logEntry.LogTemplate.Template,
                        logEntry.LogTemplate.Tokens);
                    break;
                default:
                    // This throw comes after the logger was resolved, so the tenant's logger stays
                    // cached even for an invalid level.
                    throw new InvalidEnumArgumentException(nameof(logEntry.LogAuditLogLevel),
                        (int)logEntry.LogAuditLogLevel, typeof(AuditLogLevel));
            }
        }
    }
}
