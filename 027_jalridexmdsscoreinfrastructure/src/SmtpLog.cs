/*
 * Builds the settings audit entry for enabling, disabling or updating the SMTP configuration.
 * CreateLog records the acting user's id and name and picks the wording by level, and
 * GetTemplateAndDetails fills in the action and the user's display name.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class SmtpLog : LogMessageDto
{
    public static SmtpLog CreateLog(SmtpLogAction action, UserDto user,
        AuditLogLevel logAuditLogLevel)
    {
        // Only Error switches to the failure wording, and every other level reads "was". A failed
        // Disable gives "SMTP configuration could not be {Action} by {User}." with "disabled" as
        // the action.
        var auditLogLevelMessage = logAuditLogLevel == AuditLogLevel.Error ? "could not be" : "was";

        return new SmtpLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = logAuditLogLevel,
            Category = CategoryType.Settings,
            LogType = LogType.Smtp,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(action, user, auditLogLevelMessage)
        };
    }

    private static string GetActionTextPastTense(SmtpLogAction action) => action switch
    {
        SmtpLogAction.Enable => "enabled",
        SmtpLogAction.Disable => "disabled",
        SmtpLogAction.Update => "updated",
        _ => throw new ArgumentOutOfRangeException(nameof(action))
    };

    private static LogTemplate GetTemplateAndDetails(SmtpLogAction action, UserDto user, string auditLevelMessage)
    {
        return new()
        {
            Template = "SMTP configuration " + auditLevelMessage + " {Action} by {User}.",
            Tokens = [GetActionTextPastTense(action), user.GetNiceName()]
        };
    }
}
