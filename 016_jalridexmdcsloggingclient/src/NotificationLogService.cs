/*
 * Turns changes to notification settings, and the outcomes of sending notifications, into log
 * entries that are awaited through the inherited PublishAddLogEvent with the caller's token.
 * Setting changes build a NotificationLog from a NotificationSetting, a NotificationLogAction and
 * the user. Toggles map their flag to Enable or Disable, recipient and configuration edits use
 * Update, and failed settings updates for email, webhook and RabbitMQ use Update at Error level.
 * Send outcomes use their own log types, with the level chosen by the caller. Telemetry changes
 * use TelemetryLog with a UserInfo instead of a UserDto.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Provides logging services for different types of notications actions.
/// </summary>
public sealed class NotificationLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider), INotificationLogService
{
    #region ReportNotificationSettings
    /// <inheritdoc />
    public async Task LogGeneratedReportNotificationsEnabledDisabled(UserDto user, bool isGeneratedReportNotificationsEnabled, CancellationToken cancellationToken = default)
    {
        // True maps to Enable and false to Disable. The level stays Info whichever way the setting
        // moves.
        var log = NotificationLog.CreateLog(NotificationSetting.ReportGenerated, isGeneratedReportNotificationsEnabled ? NotificationLogAction.Enable : NotificationLogAction.Disable,
            user, AuditLogLevel.Info);

        // The publish is awaited, so an exception from PublishAddLogEvent reaches the caller of
        // the settings method.
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogGeneratedReportNotificationRecipientsUpdated(UserDto user, CancellationToken cancellationToken = default)
    {
        // Recipients have their own setting value, GeneratedReportRecipients, so a recipient edit
        // is kept apart from turning report notifications on or off.
        var log = NotificationLog.CreateLog(NotificationSetting.GeneratedReportRecipients, NotificationLogAction.Update,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion
    
    #region AccessNotificationSettings
    /// <inheritdoc />
    public async Task LogUserRequestNotificationsEnabledDisabled(UserDto user, bool isNewUserRequestNotificationsEnabled, CancellationToken cancellationToken = default)
    {
        // Only the on/off state of new user request notifications is logged in this region; it has
        // no recipients method.
        var log = NotificationLog.CreateLog(NotificationSetting.UserRequest, isNewUserRequestNotificationsEnabled ? NotificationLogAction.Enable : NotificationLogAction.Disable,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion
    
    #region BlockedFileNotificationSettings
    /// <inheritdoc />
    public async Task LogBlockedFileNotificationsEnabledDisabled(UserDto user, bool isBlockedFileNotificationsEnabled, CancellationToken cancellationToken = default)
    {
        // Same flag-to-action mapping as the other toggles, applied to the BlockedFile setting at
        // Info.
        var log = NotificationLog.CreateLog(NotificationSetting.BlockedFile, isBlockedFileNotificationsEnabled ? NotificationLogAction.Enable : NotificationLogAction.Disable,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogBlockedFileNotificationsRecipientsUpdated(UserDto user, CancellationToken cancellationToken = default)
    {
        // Blocked file recipients use BlockedFileRecipients with Update, which keeps them apart
        // from the BlockedFile toggle above.
        var log = NotificationLog.CreateLog(NotificationSetting.BlockedFileRecipients, NotificationLogAction.Update,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion
    
    #region FileScanCompleteNotificationSettings
    /// <inheritdoc />
    public async Task LogScanCompletedNotificationsEnabledDisabled(UserDto user, bool isScanCompletedNotificationsEnabled, CancellationToken cancellationToken = default)
    {
        // LogScanCompletedNotificationsUpdated below also uses ScanCompleted, so the action tells
        // the two apart: Enable or Disable here, Update there.
        var log = NotificationLog.CreateLog(NotificationSetting.ScanCompleted, isScanCompletedNotificationsEnabled ? NotificationLogAction.Enable : NotificationLogAction.Disable,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion

    #region FileScannedNotificationSettings
    /// <inheritdoc />
    public async Task LogFileScannedNotificationsEnabledDisabled(UserDto user, bool isFileScannedNotificationsEnabled, CancellationToken cancellationToken = default)
    {
        // FileScannedConfiguration is a different value from RabbitMqFileScannedConfiguration, so
        // this toggle is not mixed with the RabbitMQ file-scanned toggle further down.
        var log = NotificationLog.CreateLog(NotificationSetting.FileScannedConfiguration, isFileScannedNotificationsEnabled ? NotificationLogAction.Enable : NotificationLogAction.Disable,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion

    #region ScanCompletedNotificationSettings
    /// <inheritdoc />
    public async Task LogScanCompletedNotificationsUpdated(UserDto user, CancellationToken cancellationToken = default)
    {
        // Update on ScanCompleted, with no flag, records a change to the scan completed settings
        // that is not a toggle.
        var log = NotificationLog.CreateLog(NotificationSetting.ScanCompleted, NotificationLogAction.Update,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion

    #region EmailNotificationSettings
    /// <summary>
    /// Only the failed update is logged in this region, at Error level with the Update action;
    /// there is no success method for email settings.
    /// </summary>
    public async Task LogUpdateEmailNotificationsSettingsFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        var log = NotificationLog.CreateLog(NotificationSetting.EmailUpdated, NotificationLogAction.Update, user, AuditLogLevel.Error);
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogSendEmailNotifications(EmailNotificationLogType emailNotificationType, SendNotificationResult sendNotificationResult,
        AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default)
    {
        // Sending uses EmailNotificationLog instead of NotificationLog and takes no user. The
        // level comes from the caller and is not worked out here from sendNotificationResult.
        var log = EmailNotificationLog.CreateLog(emailNotificationType, sendNotificationResult, auditLogLevel);
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion

    #region WebhookNotificationSettings
    /// <inheritdoc />
    public async Task LogUpdateWebhookNotificationsSettingsFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // Follows the email failure pattern: WebhookUpdated with Update at Error.
        var log = NotificationLog.CreateLog(NotificationSetting.WebhookUpdated, NotificationLogAction.Update, user, AuditLogLevel.Error);
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogSendWebhookNotifications(WebhookNotificationLogType webhookNotificationLogType, SendWebhookNotificationResult sendNotificationResult,
        AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default)
    {
        // The webhook send entry comes from WebhookNotificationLog, built from the notification
        // type, the send result and the level the caller passes.
        var log = WebhookNotificationLog.CreateLog(webhookNotificationLogType, sendNotificationResult, auditLogLevel);
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion

    #region RabbitMqNotificationSettings
    /// <inheritdoc />
    public async Task LogUpdateRabbitMqNotificationsSettingsFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // A failed RabbitMQ settings update is logged as RabbitMqUpdated with Update at Error,
        // following the email and webhook failure pattern.
        var log = NotificationLog.CreateLog(NotificationSetting.RabbitMqUpdated, NotificationLogAction.Update, user, AuditLogLevel.Error);

        await PublishAddLogEvent(log, cancellationToken);
    }
    
    /// <inheritdoc />
    public async Task LogSendRabbitMqNotifications(SendWebhookNotificationResult sendNotificationResult,AuditLogLevel auditLogLevel, CancellationToken cancellationToken = default)
    {
        // Takes a SendWebhookNotificationResult, the same result type as the webhook send, and no
        // notification type. RabbitMqNotificationLog is therefore built from the result and the
        // level only.
        var log = RabbitMqNotificationLog.CreateLog(sendNotificationResult, auditLogLevel);
        
        await PublishAddLogEvent(log, cancellationToken);
    }
    
    #endregion
    
    #region RabbitMqFileScannedNotificationSettings
    /// <inheritdoc />
    public async Task LogRabbitMqFileScannedNotificationsEnabledDisabled(UserDto user, bool isFileScannedNotificationsEnabled, CancellationToken cancellationToken = default)
    {
        // Toggles RabbitMqFileScannedConfiguration with the usual true-to-Enable, false-to-Disable
        // mapping at Info.
        var log = NotificationLog.CreateLog(NotificationSetting.RabbitMqFileScannedConfiguration, isFileScannedNotificationsEnabled ? NotificationLogAction.Enable : NotificationLogAction.Disable,
            user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }

    /// <inheritdoc />
    public async Task LogRabbitMqFileScannedNotificationsChangedConfiguration(UserDto user, NotificationLogAction notificationLogAction, CancellationToken cancellationToken = default)
    {
        // Uses the same setting as the toggle above, but the caller supplies the action, so any
        // NotificationLogAction, such as Update, can be recorded for a configuration change.
        var log = NotificationLog.CreateLog(NotificationSetting.RabbitMqFileScannedConfiguration, notificationLogAction, user, AuditLogLevel.Info);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion
    
    #region Telemetry
    /// <inheritdoc />
    public async Task LogUpdateTelemetry(TelemetryConfigDto telemetryConfigDto, AuditLogLevel auditLogLevel, UserInfo user,
        CancellationToken cancellationToken = default)
    {
        // Telemetry takes the whole TelemetryConfigDto and a UserInfo rather than a UserDto, and
        // the caller sets the level.
        var log = TelemetryLog.CreateLog(telemetryConfigDto, auditLogLevel, user);

        await PublishAddLogEvent(log, cancellationToken);
    }
    #endregion
}
