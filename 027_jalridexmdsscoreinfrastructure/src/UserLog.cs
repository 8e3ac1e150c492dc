/*
 * Builds the audit entry for a user account being created, registered, removed, updated, reset or
 * changed in role. CreateLog first fills identity, level, category and the action's log type
 * through InitializeUserLog. It then attaches the message from GetTemplateAndDetails, which uses a
 * failure template at Error level and otherwise puts an action-specific phrase before the
 * past-tense action.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class UserLog : LogMessageDto
{
    public static UserLog CreateLog(UserLogAction action, UserDto user, AuditLogLevel logAuditLogLevel)
    {
        // Both steps map the same action, so an unknown action throws from the log-type mapping
        // before any template is built.
        var userLog = InitializeUserLog(action, user, logAuditLogLevel);
        userLog.LogTemplate = GetTemplateAndDetails(action, user, logAuditLogLevel);
        return userLog;
    }

    private static LogTemplate GetTemplateAndDetails(UserLogAction action, UserDto user, AuditLogLevel logAuditLogLevel,
        UserDto currentUser = null)
    {
        // At Error level the phrase from GetLogDetail is not used, so even a failed role update
        // reads "User {Username} could not be {Action}."
        if (logAuditLogLevel == AuditLogLevel.Error)
        {
            return new LogTemplate
            {
                Template = "User {Username} could not be {Action}.",
                Tokens = [user.UserName, GetActionTextPastTense(action)]
            };
        }

        var prefixTemplateString = GetLogDetail(action);

        if (currentUser != null)
        {
            return new()
            {
                Template = "User {Username}" + prefixTemplateString + " {Action} by {CurrentUser}.",
                Tokens = [user.UserName, GetActionTextPastTense(action), currentUser.GetNiceName()]
            };
        }

        return new()
        {
            Template = "User {Username}" + prefixTemplateString + " {Action}.",
            Tokens = [user.UserName, GetActionTextPastTense(action)]
        };
    }

    /// <summary>
    /// Phrase placed between the user name and {Action}. Most actions get " was", giving "User
    /// {Username} was {Action}." with "created" for Create.
    /// </summary>
    private static string GetLogDetail(UserLogAction action) => action switch
    {
        UserLogAction.UpdateRole => "'s role was ",
        UserLogAction.ResetPassword => "'s password was ",
        _ => " was"
    };

    private static UserLog InitializeUserLog(UserLogAction action, UserDto user, AuditLogLevel logAuditLogLevel) => new()
    {
        UserId = user.Id,
        UserName = user.UserName,
        LogAuditLogLevel = logAuditLogLevel,
        Category = CategoryType.Users,
        LogType = GetLogTypeBasedOnAction(action),
        TimeStamp = DateTime.UtcNow,
    };

    /// <summary>
    /// Update and ResetPassword share the UserUpdated log type; only the action text, "updated" or
    /// "reset", tells them apart.
    /// </summary>
    private static LogType GetLogTypeBasedOnAction(UserLogAction action) => action switch
    {
        UserLogAction.Create => LogType.UserCreated,
        UserLogAction.Register => LogType.UserRegistered,
        UserLogAction.Remove => LogType.UserRemoved,
        UserLogAction.UpdateRole => LogType.UserRoleUpdated,
        UserLogAction.Update => LogType.UserUpdated,
        UserLogAction.ResetPassword => LogType.UserUpdated,
        _ => throw new ArgumentOutOfRangeException(nameof(action))
    };

    private static string GetActionTextPastTense(UserLogAction action) => action switch
    {
        UserLogAction.Create => "created",
        UserLogAction.Register => "registered",
        UserLogAction.UpdateRole => "updated",
        UserLogAction.Remove => "removed",
        UserLogAction.Update => "updated",
        UserLogAction.ResetPassword => "reset",
        _ => throw new ArgumentOutOfRangeException(nameof(action))
    };
}
