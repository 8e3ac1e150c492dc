/*
 * Builds a login audit entry in the Authentication category with type LoggedIn. Only the Error
 * level selects "was unable to login."; every other level writes "logged in." The user's display
 * name fills {User}.
 */
using System;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    public sealed class LoginLog : LogMessageDto {
        public static LoginLog CreateLog(UserDto user, AuditLogLevel auditLogLevel) {
            return new LoginLog {
                UserId = user.Id,
                UserName = user.UserName,
                Category = CategoryType.Authentication,
                LogType = LogType.LoggedIn,
                LogAuditLogLevel = auditLogLevel,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = new LogTemplate {
                    Template = $"{{User}} {(auditLogLevel == AuditLogLevel.Error ? "was unable to login." : "logged in.")}",
                    Tokens = [user.GetNiceName()],
                },
            };
        }
    }
}
