namespace jalridex.mdcs.models;

/// <summary>
/// Notification settings, including the recipient choices for generated reports and blocked files.
/// </summary>
public enum NotificationSetting
{
    ReportGenerated,
    GeneratedReportRecipients,
    Updated,
    UserRequest,
    BlockedFile,
    BlockedFileRecipients
}
