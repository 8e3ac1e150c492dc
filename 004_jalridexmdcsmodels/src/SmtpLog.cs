namespace jalridex.mdcs.models;

/// <summary>
///     Class to describe the log entry associated with SMTP actions
/// </summary>
public sealed class SmtpLog : AuditLog
{
    /// <summary>
    ///     Method to create a new SMTP log entry
    /// </summary>
    /// <param name="action">The <see cref="SmtpLogAction" /> action</param>
    /// <param name="user">The user object which performed the action</param>
    /// <param name="logAuditLogLevel">The log audit level</param>
    /// <returns>A <see cref="SmtpLog" /> object data</returns>
    public static SmtpLog CreateLog(SmtpLogAction action, User user, AuditLogLevel logAuditLogLevel)
    {
        // Any level other than Error, including warnings, gets the success wording "was ... by".
        // Only Error gets "could not be".
        return new SmtpLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = logAuditLogLevel,
            Category = CategoryType.Settings,
            LogType = LogType.Smtp,
            Details = logAuditLogLevel != AuditLogLevel.Error
                ? $"SMTP configuration was {GetActionTextPastTense(action)} by {user.GetNiceName()}."
                : $"SMTP configuration could not be {GetActionTextPastTense(action)} by {user.GetNiceName()}.",
            TimeStamp = DateTime.UtcNow
        };
    }

    /// <summary>
    ///     Auxiliary function which converts an enumeration value to a friendly past text construction (i.e. updated,
    ///     deleted)
    /// </summary>
    /// <param name="action">The <see cref="SmtpLogAction" /> action</param>
    /// <returns>A string of the action state</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    ///     Thrown if an enumeration is passed but no text is assigned to it (i.e.
    ///     not handled by the switch block)
    /// </exception>
    private static string GetActionTextPastTense(SmtpLogAction action)
    {
        // Every SmtpLogAction must have a case here, since an unmapped value throws and no log
        // entry is created.
        return action switch
        {
            SmtpLogAction.Enable => "enabled",
            SmtpLogAction.Disable => "disabled",
            SmtpLogAction.Update => "updated",
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }
}
