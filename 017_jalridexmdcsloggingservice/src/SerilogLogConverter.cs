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
    /// Serilog has six levels and audit levels four, so Verbose and Debug share Debug, and Error and
    /// Fatal share Error.
    /// </summary>
    private static AuditLogLevel ConvertLogEventLevelToAuditLogLevel(LogEventLevel logEventLevel)
    {
        return logEventLevel switch
        {
            LogEventLevel.Verbose => AuditLogLevel.Debug,
            LogEventLevel.Debug => AuditLogLevel.Debug, //We receive only audit log messages, debug messages are at a lower level
            LogEventLevel.Information => AuditLogLevel.Info,
            LogEventLevel.Warning => AuditLogLevel.Warn,
            LogEventLevel.Error => AuditLogLevel.Error,
            LogEventLevel.Fatal => AuditLogLevel.Error,
            _ => throw new ArgumentOutOfRangeException(nameof(logEventLevel), logEventLevel, null)
        };
    }

    /// <summary>
    /// Mapping back cannot restore Verbose or Fatal.
    /// </summary>
    internal static LogEventLevel ConvertAuditLogLevelToLogEventLevel(AuditLogLevel auditLogLevel)
    {
        return auditLogLevel switch
        {
            AuditLogLevel.Debug => LogEventLevel.Debug,
            AuditLogLevel.Info => LogEventLevel.Information,
            AuditLogLevel.Warn => LogEventLevel.Warning,
            AuditLogLevel.Error => LogEventLevel.Error,
            _ => throw new ArgumentOutOfRangeException(nameof(auditLogLevel), auditLogLevel, null)
        };
    }
}
