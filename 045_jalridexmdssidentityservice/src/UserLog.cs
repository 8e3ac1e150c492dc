/*
 * Builds audit log entries for actions on user accounts. CreateLog decides whose identity the
 * entry is recorded under and stamps the log type, level, category and UTC time. It then attaches
 * a LogTemplate, whose placeholder text and positional token list describe the event. The template
 * depends on the audit level and on which optional parameters are supplied: failures get a "could
 * not be" message, property updates with a known acting user get a "Modified property" message,
 * and every other entry gets a short past-tense sentence. Two switches map each action to a log
 * type and a past-tense verb, and both throw for unmapped actions.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.identity.service;

public sealed class UserLog : LogMessageDto
{
    /// <summary>
    /// Every template starts with this text, so the target user's name is always the first token.
    /// </summary>
    private const string TargetUserNameTemplate = "User {TargetUsername}";

    internal static UserLog CreateLog(CreateLogParameters createLogParameters)
    {
        // When an acting user is present, the entry is recorded under them rather than the target,
        // and the target still appears by name in the tokens. Example: an admin updating a user's
        // email yields the admin's UserId and UserName, with a message that starts with the
        // target's username.
        var userInfo = createLogParameters.User;
        if (createLogParameters.CurrentUser is not null)
        {
            userInfo = new UserInfo
            {
                UserId = createLogParameters.CurrentUser.Id,
                UserName = createLogParameters.CurrentUser.UserName
            };
        }

        var logMessage = InitializeUserLog(createLogParameters.Action, userInfo, createLogParameters.LogAuditLogLevel);
        // The template is assigned after initialization because building it needs the full
        // parameters, not just the action, user and level.
        logMessage.LogTemplate = GetTemplateAndDetails(createLogParameters);

        return logMessage;
    }

    private static LogTemplate GetTemplateAndDetails(CreateLogParameters createLogParameters)
    {
        //Different message for failed action
        if (createLogParameters.LogAuditLogLevel == AuditLogLevel.Error)
        {
            //So that we log who attempted to perform action but failed to do so
            var faileLogTemplate = new LogTemplate
            {
                Template = $"{TargetUserNameTemplate} could not be {{Action}} by {{UserName}}.",
                Tokens = [
                    createLogParameters.User.UserName,
                    GetActionTextPastTense(createLogParameters.Action),
                    createLogParameters.CurrentUser?.UserName ?? createLogParameters.User.UserName
                ],
            };

            // Tokens fill the placeholders by position: target name, then verb, then actor. When
            // no current user is given, the actor falls back to the target's own name.
            return faileLogTemplate;
        }

        var logDetail = GetLogDetail(createLogParameters.Action);
        //Has Current user is the context here who actually initiated the message meaning if updating role then current user
        //is admin and created user is the target user
        if (createLogParameters.CurrentUser is not null &&
            createLogParameters.UpdatedUserProperty is not null &&
            createLogParameters.UpdateUserDataParameters is not null)
        {
            //If a specific property was updated make a new log message
            return GetUpdateUserReturnTemplate(logDetail, createLogParameters.Action, createLogParameters.User,
                createLogParameters.CurrentUser, createLogParameters.UpdateUserDataParameters,
                createLogParameters.UpdatedUserProperty.Value);
        }

        // Used for non-error entries that lack the full set of update parameters, and no actor
        // appears. Example: Remove gives "User {TargetUsername} was {Action}." with the tokens
        // [name, "removed"].
        return new LogTemplate
        {
            Template = $"{TargetUserNameTemplate}{logDetail} {{Action}}.",
            Tokens = [
                createLogParameters.User.UserName,
                GetActionTextPastTense(createLogParameters.Action)
            ],
        };
    }

    private static LogTemplate GetUpdateUserReturnTemplate(string logDetail, //This logDetail is e.g. "'s role was" for update role etc...
        UserLogAction action,
        UserInfo user,
        User currentUser,
        UpdateUserDataParameters updateUserDataParameters,
        UpdatedUserProperty updatedUserProperty)
    {
        // Every named property case puts the same first three tokens (target, verb, actor) and the
        // property name fourth. Role, Email and FullName add the new value as a fifth token, using
        // fallback text when it is null, while Password and AccountSecurity record no value.
        switch (updatedUserProperty)
        {
            // Role is formatted with ToString, so a null role becomes "Unknown role" rather than
            // an empty token.
            case UpdatedUserProperty.Role:
                return new LogTemplate
                {
                    Template =
                        $"{TargetUserNameTemplate}{logDetail} {{Action}} by {{UserName}}. Modified property: {{UpdatedUserProperty}} to {{NewRole}}",
                    Tokens =
                    [
                        user.UserName,
                        GetActionTextPastTense(action),
                        currentUser.UserName,
                        updatedUserProperty.GetNameOfUpdatedUserProperty(),
                        updateUserDataParameters.Role?.ToString() ?? "Unknown role"
                    ],
                };
            case UpdatedUserProperty.Email:
                return new LogTemplate
                {
                    Template =
                        $"{TargetUserNameTemplate}{logDetail} {{Action}} by {{UserName}}. Modified property: {{UpdatedUserProperty}} to {{NewEmail}}",
                    Tokens =
                    [
                        user.UserName,
                        GetActionTextPastTense(action),
                        currentUser.UserName,
                        updatedUserProperty.GetNameOfUpdatedUserProperty(),
                        updateUserDataParameters.Email ?? "Unknown Email"
                    ],
                };
            case UpdatedUserProperty.FullName:
                return new LogTemplate
                {
                    Template =
                        $"{TargetUserNameTemplate}{logDetail} {{Action}} by {{UserName}}. Modified property: {{UpdatedUserProperty}} to {{NewFullName}}",
                    Tokens =
                    [
                        user.UserName,
                        GetActionTextPastTense(action),
                        currentUser.UserName,
                        updatedUserProperty.GetNameOfUpdatedUserProperty(),
                        updateUserDataParameters.FullName ?? "Unknown Full Name"
                    ],
                };
            case UpdatedUserProperty.Password:
                return new LogTemplate
                {
                    Template =
                        $"{TargetUserNameTemplate}{logDetail} {{Action}} by {{UserName}}. Modified property: {{UpdatedUserProperty}}",
                    Tokens =
                    [
                        user.UserName,
                        GetActionTextPastTense(action),
                        currentUser.UserName,
                        updatedUserProperty.GetNameOfUpdatedUserProperty()
                    ],
                };
            case UpdatedUserProperty.AccountSecurity:
                return new LogTemplate
                {
                    Template =
                        $"{TargetUserNameTemplate}{logDetail} {{Action}} by {{UserName}}. Modified property: {{UpdatedUserProperty}}",
                    Tokens =
                    [
                        user.UserName,
                        GetActionTextPastTense(action),
                        currentUser.UserName,
                        updatedUserProperty.GetNameOfUpdatedUserProperty()
                    ],
                };
            // Any other enum value still records the target, verb and actor, with the property
            // written literally as Unknown and no fourth token.
            default:
                return new LogTemplate
                {
                    Template = $"{TargetUserNameTemplate}{logDetail} {{Action}} by {{UserName}}. Modified property: Unknown",
                    Tokens = [
                        user.UserName,
                        GetActionTextPastTense(action),
                        currentUser.UserName
                    ],
                };
        }
    }

    /// <summary>
    /// Returns the text placed right after the target name. For example, UpdateRole in the plain
    /// template gives "User {TargetUsername}'s role was {Action}."
    /// </summary>
    private static string GetLogDetail(UserLogAction action)
    {
        return action switch //Specific template if action on user role add some special details
        {
            UserLogAction.UpdateRole => "'s role was",
            UserLogAction.ResetPassword => "'s password was",
            _ => " was"
        };
    }

    private static UserLog InitializeUserLog(UserLogAction action, UserInfo user,
        AuditLogLevel logAuditLogLevel)
    {
        // LogType comes from the action and throws for unmapped actions, so CreateLog fails before
        // any template is built.
        return new UserLog
        {
            UserId = user.UserId,
            UserName = user.UserName,
            LogAuditLogLevel = logAuditLogLevel,
            Category = CategoryType.Users,
            LogType = GetLogTypeBasedOnAction(action),
            TimeStamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Update and ResetPassword share LogType.UserUpdated, so the log type alone cannot tell
    /// them apart.
    /// </summary>
    private static LogType GetLogTypeBasedOnAction(UserLogAction action)
    {
        // UpdateRole keeps its own distinct type, and any action not listed throws
        // ArgumentOutOfRangeException.
        return action switch
        {
            //Create, Register, UpdateRole, Remove
            UserLogAction.Create => LogType.UserCreated,
            UserLogAction.Register => LogType.UserRegistered,
            UserLogAction.Remove => LogType.UserRemoved,
            UserLogAction.UpdateRole => LogType.UserRoleUpdated,
            UserLogAction.Update => LogType.UserUpdated,
            UserLogAction.ResetPassword => LogType.UserUpdated,
            _ => throw new ArgumentOutOfRangeException(nameof(action))
        };
    }

    private static string GetActionTextPastTense(UserLogAction action)
    {
        // Supplies the {Action} token. UpdateRole and Update both read "updated", so only the log
        // type and the detail text set them apart, and unlisted actions throw as in the log-type
        // switch.
        return action switch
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
}
