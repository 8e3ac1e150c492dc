/*
 * Builds audit entries for starting and completing a Deep CDR revert on a file, filed under
 * ScanActivities with the FileDecryption log type. CreateLog sets the common fields, and
 * GetTemplateAndDetails chooses the wording from the action and from whether the level is Error.
 * The file's log info supplies a template fragment that is spliced into the message, and that
 * fragment's DataObjects become the message tokens.
 */
using System;
using jalridex.mdcs.common;

namespace jalridex.mdss.core.infrastructure;

public sealed class DeepCdrLog : LogMessageDto
{
    public enum DeepCdrLogAction
    {
        RevertComplete,
        RevertStart
    }

    /// <summary>
    /// The user's Id and UserName are recorded even for RevertComplete, although that message does
    /// not name the user.
    /// </summary>
    public static DeepCdrLog CreateLog(FileDto file, DeepCdrLogAction action, UserDto user, AuditLogLevel auditLogLevel)
    {
        return new DeepCdrLog
        {
            UserId = user.Id,
            UserName = user.UserName,
            LogAuditLogLevel = auditLogLevel,
            Category = CategoryType.ScanActivities,
            LogType = LogType.FileDecryption,
            TimeStamp = DateTime.UtcNow,
            LogTemplate = GetTemplateAndDetails(user, auditLogLevel, action, file)
        };
    }

    private static LogTemplate GetTemplateAndDetails(UserDto user, AuditLogLevel auditLogLevel, DeepCdrLogAction action, FileDto file)
    {
        switch (action)
        {
            // RevertComplete messages carry only the file's tokens, so their text must not contain
            // a {User} placeholder.
            case DeepCdrLogAction.RevertComplete:
                {
                    return auditLogLevel == AuditLogLevel.Error
                        ? new LogTemplate
                        {
                            Template = $"Failed to revert Deep CDR for file {file.GetLogInfo().Template}",
                            Tokens = file.GetLogInfo().DataObjects
                        }
                        : new LogTemplate
                        {
                            Template = $"Deep CDR reverted. File {file.GetLogInfo().Template} was changed back to the original version.",
                            Tokens = file.GetLogInfo().DataObjects
                        };
                }
            // RevertStart puts the user's display name ahead of the file's tokens, in the same
            // order as {User} comes before the file fragment in the text.
            case DeepCdrLogAction.RevertStart:
                {
                    return auditLogLevel == AuditLogLevel.Error
                        ? new LogTemplate
                        {
                            Template = $"User {{User}} failed to start decryption for file {file.GetLogInfo().Template}",
                            Tokens = [user.GetNiceName(), .. file.GetLogInfo().DataObjects]
                        }
                        : new LogTemplate
                        {
                            Template = $"User {{User}} started decryption for file {file.GetLogInfo().Template}",
                            Tokens = [user.GetNiceName(), .. file.GetLogInfo().DataObjects]
                        };
                }
            // Any value other than the two defined actions, such as an integer cast to the enum,
            // throws here.
            default:
                throw new ArgumentOutOfRangeException(nameof(action), action, null);
        }
    }
}
