/*
 * Builds audit log entries for storage add, update and delete actions. CreateLog fills in the
 * user, level, category, log type and UTC timestamp, and GetTemplateAndDetails builds the message
 * template and its tokens. A missing user is recorded as System.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.storages.service
{
    [ExcludeFromCodeCoverage(Justification = "We do not have unit tests for DTOs")]
    public sealed class StorageLog : LogMessageDto
    {
        public static StorageLog CreateLog(NewStorage storage, StorageLogAction action, UserInfo? user, AuditLogLevel logAuditLogLevel)
        {
            // Error-level entries read "could not be" instead of "was". The user is passed with a
            // null-forgiving operator, but GetTemplateAndDetails still substitutes System for
            // null.
            return new StorageLog
            {
                UserId = user == null ? "System" : user.UserId,
                UserName = user == null ? "System" : user.UserName,
                LogAuditLogLevel = logAuditLogLevel,
                Category = CategoryType.StorageUnits,
                LogType = GetLogTypeBasedOnAction(action),
                TimeStamp = DateTime.UtcNow,
                LogTemplate = GetTemplateAndDetails(storage, action, user!, logAuditLogLevel != AuditLogLevel.Error ? "was" : "could not be")
            };
        }

        private static LogTemplate GetTemplateAndDetails(NewStorage storage, StorageLogAction action, UserInfo? user, string auditLevelMessage)
        {
            // For an Add at Error level, the template is Storage, then the storage's own template
            // text, then could not be {Action} by {User}.
            var logTemplate = new LogTemplate()
            {
                Template = "Storage " + storage.GetLogInfo().Template + " " + auditLevelMessage + " {Action} by {User}.",

            };

            // Tokens must follow placeholder order: the storage's own data objects first, then the
            // past-tense action, then the user name or System.
            logTemplate.Tokens = [.. storage.GetLogInfo().DataObjects, GetActionTextPastTense(action), user == null ? "System" : user.UserName];

            return logTemplate;
        }

        /// <summary>
        /// Both switches cover the same three actions. Any other value throws
        /// ArgumentOutOfRangeException, so CreateLog fails for it.
        /// </summary>
        private static LogType GetLogTypeBasedOnAction(StorageLogAction action) => action switch
        {
            StorageLogAction.Add => LogType.StorageAdded,
            StorageLogAction.Update => LogType.StorageUpdated,
            StorageLogAction.Delete => LogType.StorageRemoved,
            _ => throw new ArgumentOutOfRangeException(nameof(action)),
        };

        private static string GetActionTextPastTense(StorageLogAction action) => action switch
        {
            StorageLogAction.Add => "added",
            StorageLogAction.Update => "updated",
            StorageLogAction.Delete => "removed",
            _ => throw new ArgumentOutOfRangeException(nameof(action)),
        };
    }
}
