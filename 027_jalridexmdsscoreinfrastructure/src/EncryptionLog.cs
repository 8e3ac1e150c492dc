/*
 * Builds Settings audit entries with the Encryption log type, covering key generation progress and
 * requests cancelled because a key rotation was running. CreateLog fills in the common fields, and
 * GetTemplateAndDetails chooses the message by log type and fills its single placeholder token.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class EncryptionLog : LogMessageDto
{
    public static EncryptionLog CreateLog(EncryptionLogType logType, EncryptionLogAction action, UserDto user, AuditLogLevel logAuditLogLevel, string? request = null)
    {
        return new EncryptionLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = logAuditLogLevel,
            Category = CategoryType.Settings,
            LogType = LogType.Encryption,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(action, user, logType, request)
        };
    }

    private static LogTemplate GetTemplateAndDetails(EncryptionLogAction action, UserDto user, EncryptionLogType logType, string? request)
    {
        // KeyGeneration places the whole phrase from GetActionAndUser into the {ActionAndUser}
        // token. Any other log type throws NotImplementedException.
        return logType switch
        {
            EncryptionLogType.KeyGeneration => new LogTemplate
            {
                Template = $"Key generation {{ActionAndUser}}.",
                Tokens = [GetActionAndUser(action, user)]
            },
            EncryptionLogType.RequestCancelledEncryptionInProgress => new LogTemplate
            {
                Template = $"Request {{Request}} was cancelled because a key rotation is currently in progress.",
                Tokens = [request != null ? " " + request : string.Empty],
            },
            _ => throw new NotImplementedException(nameof(logType))
        };
    }

    /// <summary>
    /// For example, Started gives "was started by &lt;display name&gt;", producing "Key generation
    /// was started by …". Only Started names the user, and actions outside the three cases throw.
    /// </summary>
    private static string GetActionAndUser(EncryptionLogAction action, UserDto user)
    {
        return action switch
        {
            EncryptionLogAction.Started => $"was started by {user.GetNiceName()}",
            EncryptionLogAction.Completed => "was completed",
            EncryptionLogAction.Failed => "failed",
            _ => throw new ArgumentOutOfRangeException(nameof(action)),
        };
    }
}
