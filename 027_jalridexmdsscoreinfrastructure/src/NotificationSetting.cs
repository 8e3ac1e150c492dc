/*
 * Names each notification setting that can change, covering report, user-request, blocked-file and
 * scan events plus per-channel updates.
 */
namespace jalridex.mdss.core.infrastructure;

public enum NotificationSetting
{
    ReportGenerated,
    GeneratedReportRecipients,
    UserRequest,
    BlockedFile,
    BlockedFileRecipients,
    ScanCompleted,
    ScanCompletedConfiguration,
    FileScannedConfiguration,
    RabbitMqFileScannedConfiguration,
    EmailUpdated,
    WebhookUpdated,
    RabbitMqUpdated,
}
