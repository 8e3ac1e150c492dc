/*
 * Audits the adding, updating, removing, enabling and disabling of external logger configurations.
 * CreateLog sets the level to Info only when the result is Success and to Error otherwise, maps
 * the action to a log type, and builds the message from the result. Action verbs come from the
 * past-tense and present-participle helpers, and isEnabled affects only UpdateStatus, where it
 * chooses between the enable and disable wording.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class ExternalLoggerLog : LogMessageDto
{
    /// <summary>
    /// The server details text appears only in the success message; the failure messages do not
    /// include it.
    /// </summary>
    public static ExternalLoggerLog CreateLog(string externalLoggerServerDetails, bool isEnabled, UserDto user, ExternalLoggerLogAction logAction, ModifyExternalLoggerLogResult result)
    {
        return new ExternalLoggerLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = result == ModifyExternalLoggerLogResult.Success ? AuditLogLevel.Info : AuditLogLevel.Error,
            Category = CategoryType.Settings,
            LogType = GetLogTypeBasedOnAction(logAction),
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(externalLoggerServerDetails, isEnabled, logAction, user, result),
        };
    }

    /// <summary>
    /// UpdateStatus shares ExternalLoggerUpdate with Update, so only the message text distinguishes
    /// a status change from an ordinary update.
    /// </summary>
    private static LogType GetLogTypeBasedOnAction(ExternalLoggerLogAction logAction)
    {
        return logAction switch
        {
            ExternalLoggerLogAction.Add => LogType.ExternalLoggerAdd,
            ExternalLoggerLogAction.Update => LogType.ExternalLoggerUpdate,
            ExternalLoggerLogAction.Delete => LogType.ExternalLoggerDelete,
            ExternalLoggerLogAction.UpdateStatus => LogType.ExternalLoggerUpdate,
            _ => throw new ArgumentOutOfRangeException(nameof(logAction), logAction, null)
        };
    }

    /// <summary>
    /// The Success message puts {Action} before {User}, while every failure message puts {User}
    /// first, so the token order differs between branches to match each text.
    /// </summary>
    private static LogTemplate GetTemplateAndDetails(string externalLoggerServerDetails, bool isEnabled, ExternalLoggerLogAction logAction, UserDto user, ModifyExternalLoggerLogResult result)
    {
        // For example, a successful Delete gives tokens ["removed", name].
        // FailedAlreadyEnabledDisabled with UpdateStatus and isEnabled true gives [name,
        // "enabling", "enabled"], meaning enabling failed because the logger was already enabled.
        // Results that are not listed throw.
        return result switch
        {
            ModifyExternalLoggerLogResult.Success => new LogTemplate
            {
                Template = $"External logger {externalLoggerServerDetails} was {{Action}} by {{User}}.",
                Tokens = [GetActionTextPastTense(logAction, isEnabled), user.GetNiceName()]
            },
            ModifyExternalLoggerLogResult.FailedAlreadyExists => new LogTemplate
            {
                Template = $"{{User}} {{Action}} external logger failed because one with the same configuration already exists.",
                Tokens = [user.GetNiceName(), GetActionTextPresentTense(logAction, isEnabled)]
            },
            ModifyExternalLoggerLogResult.FailedToTest => new LogTemplate
            {
                Template = $"{{User}} {{Action}} external logger failed because the configuration is not valid.",
                Tokens = [user.GetNiceName(), GetActionTextPresentTense(logAction, isEnabled)]
            },
            ModifyExternalLoggerLogResult.FailedToNotFound => new LogTemplate
            {
                Template = $"{{User}} {{Action}} external logger failed because the configuration does not exist.",
                Tokens = [user.GetNiceName(), GetActionTextPresentTense(logAction, isEnabled)]
            },
            ModifyExternalLoggerLogResult.FailedAlreadyEnabledDisabled => new LogTemplate
            {
                Template = $"{{User}} {{Action}} external logger failed because it was already {{PastAction}}.",
                Tokens = [user.GetNiceName(), GetActionTextPresentTense(logAction, isEnabled), GetActionTextPastTense(logAction, isEnabled)]
            },
            ModifyExternalLoggerLogResult.Failed => new LogTemplate
            {
                Template = $"{{User}} {{Action}} external logger failed because an unexpected error occurred.",
                Tokens = [user.GetNiceName(), GetActionTextPresentTense(logAction, isEnabled)]
            },
            ModifyExternalLoggerLogResult.FailedNumberOfIntegrationsExceeded => new LogTemplate
            {
                Template = $"{{User}} {{Action}} external logger failed because because the maximum number of the same integration type was exceeded.",
                Tokens = [user.GetNiceName(), GetActionTextPresentTense(logAction, isEnabled)]
            },
            _ => throw new ArgumentOutOfRangeException(nameof(result), result, null)
        };
    }

    /// <summary>
    /// For UpdateStatus, isEnabled is the requested target state, so true gives "enabled" and false
    /// gives "disabled".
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
    /// Uses the same mapping as the past-tense helper, but in present-participle form for the
    /// failure messages.
    /// </summary>
    private static string GetActionTextPresentTense(ExternalLoggerLogAction logAction, bool isEnabled)
    {
        return logAction switch
        {
            ExternalLoggerLogAction.Add => "adding",
            ExternalLoggerLogAction.Update => "updating",
            ExternalLoggerLogAction.Delete => "removing",
            ExternalLoggerLogAction.UpdateStatus => isEnabled ? "enabling" : "disabling",
            _ => throw new ArgumentOutOfRangeException(nameof(logAction))
        };
    }
}
