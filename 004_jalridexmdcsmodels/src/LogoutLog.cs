/*
 * Creates the authentication audit entry for a logout and keeps the caller's level as given.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class LogoutLog:AuditLog
    {
        public static LogoutLog CreateLog(User user,AuditLogLevel auditLogLevel)
        {
            // Warn and Error both produce the issue sentence, unlike the login entry, where Warn
            // still reads as success. Info gives "<nice name> logged out.".
            return new LogoutLog
            {
                UserId = user.Id,
                UserName = user.UserName,
                Category = CategoryType.Authentication,
                LogType = LogType.LoggedOut,
                LogAuditLogLevel = auditLogLevel,
                Details = auditLogLevel == AuditLogLevel.Warn ||
                          auditLogLevel == AuditLogLevel.Error
                    ? $"{user.GetNiceName()} encountered an issue while logging out."
                    : $"{user.GetNiceName()} logged out.",
                TimeStamp = DateTime.UtcNow
            };
        }
    }
}
