/*
 * Maps between the general LogLevel and the coarser AuditLogLevel in both directions; any value
 * not listed in a switch throws ArgumentOutOfRangeException.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdcs.models
{
    public static class LogLevelConverter
    {
        public static AuditLogLevel ToAuditLogLevel(LogLevel logLevel)
        {
            // Six levels fold into four here: Notice joins Info, and Critical joins Error.
            return logLevel switch
            {
                LogLevel.Info => AuditLogLevel.Info,
                LogLevel.Notice => AuditLogLevel.Info,
                LogLevel.Debug => AuditLogLevel.Debug,
                LogLevel.Warning => AuditLogLevel.Warn,
                LogLevel.Error => AuditLogLevel.Error,
                LogLevel.Critical => AuditLogLevel.Error,
                _ => throw new ArgumentOutOfRangeException(nameof(logLevel), logLevel, null)
            };
        }
        
        /// <summary>
        /// The round trip is lossy: Info and Notice both become AuditLogLevel.Info, which maps back
        /// to Notice, and Critical becomes Error, which comes back as Error.
        /// </summary>
        public static LogLevel ToLogLevel(AuditLogLevel auditLogLevel)
        {
            return auditLogLevel switch
            {
                AuditLogLevel.Info => LogLevel.Notice,
                AuditLogLevel.Debug => LogLevel.Debug,
                AuditLogLevel.Warn => LogLevel.Warning,
                AuditLogLevel.Error => LogLevel.Error,
                _ => throw new ArgumentOutOfRangeException(nameof(auditLogLevel), auditLogLevel, null)
            };
        }
    }
}
