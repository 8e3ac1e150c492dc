/*
 * Decides whether an updated notification configuration differs from the current one. NeedsUpdate
 * ORs the email, webhook and RabbitMQ checks, and each check descends into its subsections only
 * when both sides hold that section. A null on either side counts as unchanged, so adding or
 * removing a section never reports a change. Evaluation short-circuits, so the first difference
 * found ends the walk. Header dictionaries are compared through DictionaryHelper.
 */
namespace jalridex.mdss.core.infrastructure;

public static class NotificationsConfigDtoExtensions
{
    /// <summary>
    /// For example, if the email sections match and only the webhook DestinationAddress differs,
    /// the webhook check returns true and the RabbitMQ sections are never inspected.
    /// </summary>
    public static bool NeedsUpdate(this NotificationsConfigDto current, NotificationsConfigDto updated)
    {
        return HasEmailNotificationsChanged(current, updated) ||
               HasWebhookNotificationsChanged(current, updated) ||
               HasRabbitMqNotificationsChanged(current, updated);
    }

    /// <summary>
    /// This is public and static but not an extension method, so it is called as
    /// NotificationsConfigDtoExtensions.HasEmailNotificationsChanged(current, updated).
    /// </summary>
    public static bool HasEmailNotificationsChanged(NotificationsConfigDto current, NotificationsConfigDto updated)
    {
        return current.EmailNotificationsConfig != null &&
               updated.EmailNotificationsConfig != null &&
               EmailNotificationsChanged(current.EmailNotificationsConfig, updated.EmailNotificationsConfig);
    }

    public static bool HasWebhookNotificationsChanged(NotificationsConfigDto current, NotificationsConfigDto updated)
    {
        return current.WebhookNotificationsConfig != null &&
               updated.WebhookNotificationsConfig != null &&
               WebhookNotificationsChanged(current.WebhookNotificationsConfig, updated.WebhookNotificationsConfig);
    }

    public static bool HasRabbitMqNotificationsChanged(NotificationsConfigDto current, NotificationsConfigDto updated)
    {
        return current.RabbitMqNotificationsConfig != null &&
               updated.RabbitMqNotificationsConfig != null &&
               RabbitMqNotificationsChanged(current.RabbitMqNotificationsConfig, updated.RabbitMqNotificationsConfig);
    }

    /// <summary>
    /// Email sections count as changed when any of the three subsections differs, and only
    /// subsections present on both sides take part.
    /// </summary>
    private static bool EmailNotificationsChanged(EmailNotificationsConfigDto current, EmailNotificationsConfigDto updated)
    {
        return HasGeneratedReportNotificationsChanged(current, updated) ||
               HasUserRequestNotificationsChanged(current, updated) ||
               HasBlockedFileNotificationsChanged(current, updated);
    }

    /// <summary>
    /// Webhook sections count as changed when the scan-completed or file-scanned settings differ,
    /// or when the address, headers or request type differ. Scan-completed and file-scanned entries
    /// may be null and are then skipped.
    /// </summary>
    private static bool WebhookNotificationsChanged(WebhookNotificationsConfigDto current, WebhookNotificationsConfigDto updated)
    {
        return ScanCompletedNotificationsChanged(current.ScanCompletedNotificationsConfig, updated.ScanCompletedNotificationsConfig) ||
               FileScannedNotificationsChanged(current.FileScannedNotificationConfig, updated.FileScannedNotificationConfig) ||
               HasWebhookNotificationSettingsChanged(current, updated);
    }

    /// <summary>
    /// URLs compare as exact strings. Headers compare by content, so the same pairs in a different
    /// insertion order are equal, while a null header map differs from an empty one.
    /// </summary>
    private static bool RabbitMqNotificationsChanged(RabbitMqNotificationsConfigDto current, RabbitMqNotificationsConfigDto updated)
    {
        return current.RabbitMqUrl != updated.RabbitMqUrl ||
            FileScannedNotificationsChanged(current.FileScannedNotificationConfig, updated.FileScannedNotificationConfig) ||
            !DictionaryHelper.DictionariesAreEqual(current.Headers, updated.Headers);
    }

    private static bool GeneratedReportNotificationsChanged(GeneratedReportNotificationsConfigDto current, GeneratedReportNotificationsConfigDto updated)
    {
        return current.IsEnabled != updated.IsEnabled ||
            current.RecipientsType != updated.RecipientsType;
    }

    private static bool HasGeneratedReportNotificationsChanged(EmailNotificationsConfigDto current, EmailNotificationsConfigDto updated)
    {
        return current.GeneratedReportNotificationsConfig != null &&
               updated.GeneratedReportNotificationsConfig != null &&
               GeneratedReportNotificationsChanged(current.GeneratedReportNotificationsConfig, updated.GeneratedReportNotificationsConfig);
    }

    private static bool UserRequestNotificationsChanged(UserRequestNotificationsConfigDto current, UserRequestNotificationsConfigDto updated)
    {
        return current.IsEnabled != updated.IsEnabled;
    }

    private static bool HasUserRequestNotificationsChanged(EmailNotificationsConfigDto current, EmailNotificationsConfigDto updated)
    {
        return current.UserRequestNotificationsConfig != null &&
               updated.UserRequestNotificationsConfig != null &&
               UserRequestNotificationsChanged(current.UserRequestNotificationsConfig, updated.UserRequestNotificationsConfig);
    }

    /// <summary>
    /// Both arguments are null-checked here as well, so a direct call with a null side returns
    /// false without dereferencing it.
    /// </summary>
    private static bool BlockedFileNotificationsChanged(BlockedFileNotificationsConfigDto current, BlockedFileNotificationsConfigDto updated)
    {
        return current != null &&
            updated != null &&
            (current.IsEnabled != updated.IsEnabled ||
            current.RecipientsType != updated.RecipientsType);
    }

    private static bool HasBlockedFileNotificationsChanged(EmailNotificationsConfigDto current, EmailNotificationsConfigDto updated)
    {
        return current.BlockedFileNotificationsConfig != null &&
               updated.BlockedFileNotificationsConfig != null &&
               BlockedFileNotificationsChanged(current.BlockedFileNotificationsConfig, updated.BlockedFileNotificationsConfig);
    }

    /// <summary>
    /// A null on either side yields false, so adding a scan-completed entry where none existed is
    /// not reported.
    /// </summary>
    private static bool ScanCompletedNotificationsChanged(ScanCompletedNotificationsConfigDto? current, ScanCompletedNotificationsConfigDto? updated)
    {
        return current != null && updated != null &&
               current.IsEnabled != updated.IsEnabled;
    }

    /// <summary>
    /// A change in either the flag or the scope counts; for example, a scope change with IsEnabled
    /// unchanged still returns true.
    /// </summary>
    private static bool FileScannedNotificationsChanged(FileScannedNotificationConfigDto? current, FileScannedNotificationConfigDto? updated)
    {
        return current != null && updated != null &&
            (current.IsEnabled != updated.IsEnabled ||
            current.NotificationScope != updated.NotificationScope);
    }

    /// <summary>
    /// The address is compared as an exact string and RequestType as a nullable enum, so null
    /// against a set value counts as a change.
    /// </summary>
    private static bool HasWebhookNotificationSettingsChanged(WebhookNotificationsConfigDto current, WebhookNotificationsConfigDto updated)
    {
        return current.DestinationAddress != updated.DestinationAddress ||
               !DictionaryHelper.DictionariesAreEqual(current.Headers, updated.Headers) ||
               current.RequestType != updated.RequestType;
    }
}
