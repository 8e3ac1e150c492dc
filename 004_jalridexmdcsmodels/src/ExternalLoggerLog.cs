/*
 * Builds audit entries for adding, updating, enabling or disabling, and removing external logger
 * configurations. CreateLog records the acting user and uses Info only for Success. It maps
 * UpdateStatus to the same ExternalLoggerUpdate log type as Update and passes the server
 * description, status flag and result to GetDetails. The verb helpers use isEnabled only for
 * UpdateStatus.
 */
namespace jalridex.mdcs.models;

public sealed class ExternalLoggerLog : AuditLog
{
    /// <summary>
    /// externalLoggerServerDetails is inserted into the text as given. isEnabled is the target
    /// state and matters only when logAction is UpdateStatus.
    /// </summary>
    public static ExternalLoggerLog CreateLog(string externalLoggerServerDetails,
        bool isEnabled,
        User user,
        ExternalLoggerLogAction logAction,
        ModifyExternalLoggerLogResult result)
    {
        return new ExternalLoggerLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = result == ModifyExternalLoggerLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
            Category = CategoryType.Settings,
            LogType = GetLogTypeBasedOnAction(logAction),
            Details = GetDetails(externalLoggerServerDetails, isEnabled, logAction, user, result),
            TimeStamp = DateTime.UtcNow
        };
    }

    private static LogType GetLogTypeBasedOnAction(ExternalLoggerLogAction logAction)
    {
        // UpdateStatus shares ExternalLoggerUpdate with Update, so the log type alone does not
        // tell a status toggle from a configuration edit.
        return logAction switch
        {
            ExternalLoggerLogAction.Add => LogType.ExternalLoggerAdd,
            ExternalLoggerLogAction.Update => LogType.ExternalLoggerUpdate,
            ExternalLoggerLogAction.Delete => LogType.ExternalLoggerDelete,
            ExternalLoggerLogAction.UpdateStatus => LogType.ExternalLoggerUpdate,
            _ => throw new ArgumentOutOfRangeException(nameof(logAction), logAction, null)
        };
    }

    private static string GetDetails(string externalLoggerServerDetails,
        bool isEnabled,
        ExternalLoggerLogAction logAction,
        User user,
        ModifyExternalLoggerLogResult result)
    {
        // Each failure joins the prefix "User X was unable to", the present-tense verb, the server
        // details and a reason. For example, UpdateStatus with isEnabled true and
        // FailedAlreadyEnabledDisabled gives: User X was unable to enable external logger S
        // because it was already enabled.
        return result switch
        {
            ModifyExternalLoggerLogResult.Success =>
                $"External logger {externalLoggerServerDetails} was {GetActionTextPastTense(logAction, isEnabled)} by {user.GetNiceName()}.",
            ModifyExternalLoggerLogResult.FailedAlreadyExists =>
                GetFailedLogPrefix(user) + " " + GetActionTextPresentTense(logAction, isEnabled) + " external logger " +
                externalLoggerServerDetails + " because the same configuration already exists.",
            ModifyExternalLoggerLogResult.FailedToTest =>
                GetFailedLogPrefix(user) + " " + GetActionTextPresentTense(logAction, isEnabled) + " external logger " +
                externalLoggerServerDetails + " because the configuration is not valid.",
            ModifyExternalLoggerLogResult.FailedToNotFound =>
                GetFailedLogPrefix(user) + " " + GetActionTextPresentTense(logAction, isEnabled) + " external logger " +
                externalLoggerServerDetails + " because the configuration does not exists.",
            ModifyExternalLoggerLogResult.FailedAlreadyEnabledDisabled =>
                $"{GetFailedLogPrefix(user)} {GetActionTextPresentTense(logAction, isEnabled)} external logger {externalLoggerServerDetails} because it was already {GetActionTextPastTense(logAction, isEnabled)}.",
            ModifyExternalLoggerLogResult.Failed =>
                GetFailedLogPrefix(user) + " " + GetActionTextPresentTense(logAction, isEnabled) + " external logger " +
                externalLoggerServerDetails + " because an unexpected error occurred.",
            ModifyExternalLoggerLogResult.FailedNumberOfIntegrationsExceeded =>
                GetFailedLogPrefix(user) + " " + GetActionTextPresentTense(logAction, isEnabled) + " external logger " +
                externalLoggerServerDetails + " because because the maximum number of the same integration type was exceeded.",
            _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
        };
    }

    /// <summary>
    /// Shared opening of every failure message; callers add the space before the verb.
    /// </summary>
    private static string GetFailedLogPrefix(User user)
    {
        return "User " + user.GetNiceName() + " was unable to";
    }

    /// <summary>
    /// For UpdateStatus the verb follows isEnabled: true gives "enabled" and false gives
    /// "disabled". Delete is worded "removed".
    /// </summary>
    private static string GetActionTextPastTense(ExternalLoggerLogAction logAction, bool isEnabled)
    {                
        return logAction switch
        {
            ExternalLoggerLogAction.Add => "added",
            ExternalLoggerLogAction.Update => "updated",
            ExternalLoggerLogAction.UpdateStatus => isEnabled ? "enabled" : "disabled",
            ExternalLoggerLogAction.Delete => "removed",
            _ => throw new ArgumentOutOfRangeException(nameof(logAction))
        };
    }

    /// <summary>
    /// Present-tense counterpart of GetActionTextPastTense, used in failure messages. Both must
    /// cover the same actions, or writing a failure log throws.
    /// </summary>
    private static string GetActionTextPresentTense(ExternalLoggerLogAction logAction, bool isEnabled)
    {
        return logAction switch
        {
            ExternalLoggerLogAction.Add => "add",
            ExternalLoggerLogAction.Update => "update",
            ExternalLoggerLogAction.Delete => "remove",
            ExternalLoggerLogAction.UpdateStatus => isEnabled ? "enable" : "disable",
            _ => throw new ArgumentOutOfRangeException(nameof(logAction))
        };
    }
}
