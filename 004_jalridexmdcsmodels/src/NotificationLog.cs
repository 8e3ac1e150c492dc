/*
 * Builds Settings-category audit entries for changes a user made to notification settings, always
 * with LogType.Notifications. The details sentence joins a fixed label for the setting with a
 * past-tense verb for the action. A non-Error level gives "were <verb>" wording and Error gives
 * "could not <verb>" wording, reusing the same past-tense verb. An unknown value in either mapping
 * throws ArgumentOutOfRangeException while the entry is being built.
 */
using System;

namespace jalridex.mdcs.models
{
    public sealed class NotificationLog : AuditLog
    {
        /// <summary>
        /// Example: BlockedFile with Disable at a non-Error level gives "Blocked file notifications
        /// were disabled by &lt;nice name&gt;." user must be non-null, because its Id and UserName
        /// are read directly.
        /// </summary>
        public static NotificationLog CreateLog(
            NotificationSetting notificationSetting,
            NotificationLogAction action,
            User user,
            AuditLogLevel logAuditLogLevel) =>
            new()
            {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = logAuditLogLevel,
                Category = CategoryType.Settings,
                LogType = LogType.Notifications,
                Details = logAuditLogLevel != AuditLogLevel.Error
                    ? $"{GetNotificationType(notificationSetting)} were {GetActionTextPastTense(action)} by {user.GetNiceName()}."
                    : $"{GetNotificationType(notificationSetting)} could not {GetActionTextPastTense(action)} by {user.GetNiceName()}.",
                TimeStamp = DateTime.UtcNow
            };

        /// <summary>
        /// The parameter named action holds the setting, not the action. Each of the six settings
        /// maps to one fixed label, and anything else throws.
        /// </summary>
        private static string GetNotificationType(NotificationSetting action) =>
            action switch
            {
                NotificationSetting.ReportGenerated => "Email Notifications for Scan Reports",
                NotificationSetting.GeneratedReportRecipients => "Email Notifications Scan Reports recipients",
                NotificationSetting.Updated => "Email Notifications settings",
                NotificationSetting.BlockedFile => "Blocked file notifications",
                NotificationSetting.BlockedFileRecipients => "Blocked file notifications recipients",
                NotificationSetting.UserRequest => "User request notifications",
                _ => throw new ArgumentOutOfRangeException(nameof(action))
            };

        private static string GetActionTextPastTense(NotificationLogAction action) =>
            action switch
            {
                NotificationLogAction.Enable => "enabled",
                NotificationLogAction.Disable => "disabled",
                NotificationLogAction.Update => "updated",
                _ => throw new ArgumentOutOfRangeException(nameof(action), action, null)
            };
    }
}
