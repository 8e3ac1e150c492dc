/*
 * Builds audit entries for changes to notification settings. CreateLog turns the setting and the
 * action into display text through two static lookup tables. It places that text and the user's
 * display name into a three-token template. A setting or action missing from its table throws
 * ArgumentOutOfRangeException instead of producing a log.
 */
using System;
using System.Collections.Generic;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.core.infrastructure {
    public sealed class NotificationLog : LogMessageDto {
        /// <summary>
        /// Gives the display phrase used as the {NotificationType} token. A NotificationSetting
        /// value without an entry here makes CreateLog throw.
        /// </summary>
        private static readonly Dictionary<NotificationSetting, string> NotificationTypeMap = new() {
            { NotificationSetting.ReportGenerated, "Email notifications for scan reports" },
            { NotificationSetting.GeneratedReportRecipients, "Email notifications scan reports recipients" },
            { NotificationSetting.BlockedFile, "Blocked file notifications" },
            { NotificationSetting.BlockedFileRecipients, "Blocked file notifications recipients" },
            { NotificationSetting.UserRequest, "User request notifications" },
            { NotificationSetting.ScanCompleted, "Webhook Scan completed notifications" },
            { NotificationSetting.ScanCompletedConfiguration, "Webhook Scan completed notifications details" },
            { NotificationSetting.FileScannedConfiguration, "Webhook File scanned notifications details" },
            { NotificationSetting.RabbitMqFileScannedConfiguration, "RabbitMq file scanned notifications details" },
            { NotificationSetting.EmailUpdated, "Email notifications settings" },
            { NotificationSetting.WebhookUpdated, "Webhook notifications settings" },
            { NotificationSetting.RabbitMqUpdated, "RabbitMQ notifications settings" },
        };

        /// <summary>
        /// Gives the past-tense verb used as the {Action} token. Only these three actions can be
        /// logged.
        /// </summary>
        private static readonly Dictionary<NotificationLogAction, string> ActionTextMap = new() {
            { NotificationLogAction.Enable, "enabled" },
            { NotificationLogAction.Disable, "disabled" },
            { NotificationLogAction.Update, "updated" },
        };

        /// <summary>
        /// Only the Error level changes "were" to "could not be". For example, EmailUpdated with
        /// Disable at Error reads "Email notifications settings could not be disabled by {User}."
        /// with those three tokens in order. The tokens are built before the object, so an unmapped
        /// value throws first.
        /// </summary>
        public static NotificationLog CreateLog(NotificationSetting notificationSetting, NotificationLogAction action, UserDto user, AuditLogLevel logAuditLogLevel) {
            return new NotificationLog {
                UserId = user.Id,
                UserName = user.UserName,
                LogAuditLogLevel = logAuditLogLevel,
                Category = CategoryType.Settings,
                LogType = LogType.Notifications,
                TimeStamp = DateTime.UtcNow,
                LogTemplate = new LogTemplate {
                    Template = $"{{NotificationType}} {(logAuditLogLevel == AuditLogLevel.Error ? "could not be" : "were")} {{Action}} by {{User}}.",
                    Tokens = [GetNotificationType(notificationSetting), GetActionTextPastTense(action), user.GetNiceName()],
                },
            };
        }

        /// <summary>
        /// Looks up by dictionary rather than a switch, so supported values are exactly the keys of
        /// NotificationTypeMap.
        /// </summary>
        private static string GetNotificationType(NotificationSetting action) {
            if (!NotificationTypeMap.TryGetValue(action, out var value)) {
                throw new ArgumentOutOfRangeException(nameof(action));
            }

            return value;
        }

        private static string GetActionTextPastTense(NotificationLogAction action) {
            if (!ActionTextMap.TryGetValue(action, out var value)) {
                throw new ArgumentOutOfRangeException(nameof(action), action, null);
            }

            return value;
        }
    }
}
