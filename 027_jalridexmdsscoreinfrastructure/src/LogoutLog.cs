/*
 * Builds a logout audit entry in the Authentication category with type LoggedOut. Warn or Error
 * selects the "encountered an issue" wording; any other level writes "logged out." The user's
 * display name fills {User}.
 */
using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    public sealed class LogoutLog : LogMessageDto {
        public static LogoutLog CreateLog(UserDto user, AuditLogLevel auditLogLevel) {
            return new LogoutLog {
                UserId = user.Id,
                UserName = user.UserName,
                Category = CategoryType.Authentication,
                LogType = LogType.LoggedOut,
                LogAuditLogLevel = auditLogLevel,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = new LogTemplate {
                    Template = $"{{User}} {(auditLogLevel is AuditLogLevel.Warn or AuditLogLevel.Error ? "encountered an issue while logging out." : "logged out.")}",
                    Tokens = [user.GetNiceName()],
                },
            };
        }
    }
}
