namespace jalridex.mdss.core.infrastructure;

// Data models of the notification settings, converted to and from the *Dto types by the converters.

public abstract class NotificationsConfigBase
{
    public bool IsEnabled { get; set; }
}

public sealed class UserRequestNotificationsConfig : NotificationsConfigBase;

public sealed class GeneratedReportNotificationsConfig : NotificationsConfigBase
{
    public GeneratedReportNotificationsRecipientsType RecipientsType { get; init; }
}

public sealed class BlockedFileNotificationsConfig : NotificationsConfigBase
{
    public BlockedFileNotificationsRecipientsType RecipientsType { get; init; }
}

public sealed class ScanCompletedNotificationsConfig : NotificationsConfigBase;

public sealed class FileScannedNotificationConfig : NotificationsConfigBase
{
    public FileNotificationScope NotificationScope { get; init; }
}
