using Serilog.Events;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.service;

internal static class SerilogLogConverter
{
    internal static SerilogLogDto ToSerilogLogRpcMessage(SerilogLog serilogLog)
    {
        return new SerilogLogDto
        {
            Id = serilogLog.Id,
            Level = ConvertLogEventLevelToAuditLogLevel(serilogLog.Level),
            Properties = new LogPropertiesDto
            {
                Category = serilogLog.Properties.Category,
                EventTimestamp = serilogLog.Properties.EventTimestamp,
                LogType = serilogLog.Properties.LogType,
                UserId = serilogLog.Properties.UserId,
                UserName = serilogLog.Properties.UserName
            },
            RenderedMessage = serilogLog.RenderedMessage
        };
    }

    /// <summary>
    /// Serilog has six levels and audit levels four, so Verbose and Debug share Info, and Error and
    /// Fatal share Critical.
    /// </summary>
    private static AuditLogLevel ConvertLogEventLevelToAuditLogLevel(LogEventLevel logEventLevel)
    {
        return logEventLevel switch
        {
            LogEventLevel.Verbose => AuditLogLevel.Info,
            LogEventLevel.Debug => AuditLogLevel.Info, //We receive only audit log messages, debug messages are at a lower level
            LogEventLevel.Information => AuditLogLevel.Audit,
            LogEventLevel.Warning => AuditLogLevel.Error,
            LogEventLevel.Error => AuditLogLevel.Critical,
            LogEventLevel.Fatal => AuditLogLevel.Critical,
            _ => throw new ArgumentOutOfRangeException(nameof(logEventLevel), logEventLevel, null)
        };
    }

    /// <summary>
    /// Mapping back cannot restore Verbose or Fatal: Info becomes Debug and Critical becomes Error.
    /// </summary>
    internal static LogEventLevel ConvertAuditLogLevelToLogEventLevel(AuditLogLevel auditLogLevel)
    {
        return auditLogLevel switch
        {
            AuditLogLevel.Info => LogEventLevel.Debug,
            AuditLogLevel.Audit => LogEventLevel.Information,
            AuditLogLevel.Error => LogEventLevel.Warning,
            AuditLogLevel.Critical => LogEventLevel.Error,
            _ => throw new ArgumentOutOfRangeException(nameof(auditLogLevel), auditLogLevel, null)
        };
    }
}
