using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Interface for logging notification related events.
/// </summary>
public interface INotificationLogService
{
    /// <summary>
    /// Logs the event of changing the state of receiving Generated Report notification by email.
    /// </summary>
    /// <param name="user">The related user.</param>
    /// <param name="isGeneratedReportNotificationsEnabled">The enabled status.</param>
    Task LogGeneratedReportNotificationsEnabledDisabled(UserDto user, bool isGeneratedReportNotificationsEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of updating the recipients emails receiving Generated Report notification.
    /// </summary>
    /// <param name="user">The related user.</param>
    Task LogGeneratedReportNotificationRecipientsUpdated(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the POST New User Request Notification Setting event (enable/disable).
    /// </summary>
    /// <param name="user">The user performing the action.</param>
    /// <param name="isNewUserRequestNotificationsEnabled">The enabled status.</param>
    Task LogUserRequestNotificationsEnabledDisabled(UserDto user, bool isNewUserRequestNotificationsEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the enabling or disabling event of Blocked File Received notification.
    /// </summary>
    /// <param name="user">The user performing the operation.</param>
    /// <param name="isBlockedFileNotificationsEnabled">The state of the setting.</param>
    Task LogBlockedFileNotificationsEnabledDisabled(UserDto user, bool isBlockedFileNotificationsEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of updating recipients of the Blocked File Received notification setting.
    /// </summary>
    /// <param name="user">The user performing the operation.</param>
    Task LogBlockedFileNotificationsRecipientsUpdated(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of enabling or disabling Scan Completed notifications.
    /// </summary>
    /// <param name="user">The user performing the change.</param>
    /// <param name="isScanCompletedNotificationsEnabled">The enabled status.</param>
    Task LogScanCompletedNotificationsEnabledDisabled(UserDto user, bool isScanCompletedNotificationsEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of enabling or disabling File Scanned Email Notifications.
    /// </summary>
    /// <param name="user">The user who is editing the configuration.</param>
    /// <param name="isFileScannedNotificationsEnabled">The new state of the configuration.</param>
    Task LogFileScannedNotificationsEnabledDisabled(UserDto user, bool isFileScannedNotificationsEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event when an email recipient is added to the scan completed notification
    /// </summary>
    /// <param name="user">The user who performed the add</param>
    Task LogScanCompletedNotificationsUpdated(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs when updating configuration of email notifications is failed.
    /// </summary>
    /// <param name="user">The user editing the configuration.</param>
    Task LogUpdateEmailNotificationsSettingsFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs when updating configuration of webhook notifications is failed.
    /// </summary>
    /// <param name="user">The user editing the configuration.</param>
    Task LogUpdateWebhookNotificationsSettingsFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs when updating configuration of rabbitmq notifications is failed.
    /// </summary>
    /// <param name="user">The user editing the configuration.</param>
    Task LogUpdateRabbitMqNotificationsSettingsFailed(UserDto user, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records the event of sending email notifications
    /// </summary>
    /// <param name="emailNotificationType">Email notification type</param>
    /// <param name="sendNotificationResult">The result of sending notifications attempt</param>
    /// <param name="auditLogLevel">Audit log level</param>
    Task LogSendEmailNotifications(EmailNotificationLogType emailNotificationType, SendNotificationResult sendNotificationResult, AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records the event of sending webhook notifications
    /// </summary>
    /// <param name="webhookNotificationLogType">Webhook notification type</param>
    /// <param name="sendNotificationResult">The result of sending webhook notifications attempt</param>
    /// <param name="auditLogLevel">Audit log level</param>
    Task LogSendWebhookNotifications(WebhookNotificationLogType webhookNotificationLogType, SendWebhookNotificationResult sendNotificationResult, AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Records the event of sending rabbitmq notifications
    /// </summary>
    /// <param name="sendNotificationResult">The result of sending rabbitmq notifications attempt</param>
    /// <param name="auditLogLevel">Audit log level</param>
    Task LogSendRabbitMqNotifications(SendWebhookNotificationResult sendNotificationResult, AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of changing the state of enabling or disabling File Scanned RabbitMQ Notifications.
    /// </summary>
    /// <param name="user">The user who is editing the configuration.</param>
    /// <param name="isFileScannedNotificationsEnabled">The new state of the configuration.</param>
    Task LogRabbitMqFileScannedNotificationsEnabledDisabled(UserDto user, bool isFileScannedNotificationsEnabled, CancellationToken cancellationToken = default);

    /// <summary>
    /// Logs the event of changing the configuration of RabbitMQ broker when sending file scanned notifications.
    /// </summary>
    /// <param name="user">The user who did action</param>
    /// <param name="notificationLogAction">Action of telemetry (add | update | delete | enable | disable)</param>
    Task LogRabbitMqFileScannedNotificationsChangedConfiguration(UserDto user, NotificationLogAction notificationLogAction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike the other methods here, this takes the event bus user type instead of UserDto and
    /// carries the level explicitly. Callers must therefore convert the user first and choose the
    /// level themselves.
    /// </summary>
    Task LogUpdateTelemetry(TelemetryConfigDto telemetryConfigDto, AuditLogLevel auditLogLevel, mdss.eventbus.common.UserInfo user, CancellationToken cancellationToken = default);
}
