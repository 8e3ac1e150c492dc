/*
 * Creates the authentication audit entry for a login attempt. Only AuditLogLevel.Error gives "was
 * unable to login."; any other level, Warn included, reads as a successful login.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class LoginLog:AuditLog
    {
        public static LoginLog CreateLog(User user, AuditLogLevel auditLogLevel)
        {
            return new LoginLog
            {
                UserId = user.Id,
                UserName = user.UserName,
                Category = CategoryType.Authentication,
                LogType = LogType.LoggedIn,
                LogAuditLogLevel = auditLogLevel,
                Details = $"{user.GetNiceName()} {(auditLogLevel != AuditLogLevel.Error ? "logged in." : "was unable to login.")}",
                TimeStamp = DateTime.UtcNow
            };
        }
    }
}
