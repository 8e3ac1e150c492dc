/*
 * Builds the settings audit entry for a telemetry configuration update, recording the resulting
 * "enabled" or "disabled" status at the level the caller gives.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class TelemetryLog : LogMessageDto
{
    public static TelemetryLog CreateLog(TelemetryConfigDto telemetryConfigDto, AuditLogLevel auditLogLevel, UserInfo user)
    {
        var userId = "System";
        var userName = "System";
        // With no user the entry is attributed to "System"; a given user's id and name are copied
        // as they are, even if null.
        if (user != null)
        {
            userId = user.UserId;
            userName = user.UserName;
        }
        
        return new TelemetryLog
        {
            UserId = userId,
            UserName = userName,
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.Settings,
            LogType = LogType.Telemetry,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(telemetryConfigDto)
        };
    }

    private static LogTemplate GetTemplateAndDetails(TelemetryConfigDto telemetryConfigDto)
    {        
        var telemetryStatus = telemetryConfigDto.IsEnabled ? "enabled" : "disabled";

        return new LogTemplate
        {
            Template = "Telemetry configuration was updated. Status: {Status}",
            Tokens = [telemetryStatus]
        };
    }
}
