/*
 * Numbers the eight vPack config kinds from 1 to 8 and gives each kind several alias names that
 * share its value.
 */
namespace jalridex.mdss.ocm;

public enum VPackConfigType
{
    /// <summary>
    /// Numbering starts at 1, so default(VPackConfigType), which is 0, matches no named member.
    /// </summary>
    ScanConfigs = 1,
    StorageConfigs = 2,
    SmtpConfigs = 3,
    NotificationConfigs = 4,
    RetentionConfigs = 5,
    ExternalLoggerConfigs = 6,
    UserConfigs = 7,
    LicenseConfigs = 8,
    // Names the job dispatcher (012) uses.
    ScanConfig = ScanConfigs,
    StorageConfig = StorageConfigs,
    SmtpConfig = SmtpConfigs,
    NotificationConfig = NotificationConfigs,
    RetentionConfig = RetentionConfigs,
    ExternalLoggerConfig = ExternalLoggerConfigs,
    UserConfig = UserConfigs,
    LicenseConfig = LicenseConfigs,
    /// <summary>
    /// Because aliases share a value, ToString or Enum.GetName on a value may return any of its
    /// names, and parsing any alias gives the same number.
    /// </summary>
    Scanning = ScanConfigs,
    Storage = StorageConfigs,
    Smtp = SmtpConfigs,
    Notification = NotificationConfigs,
    Retention = RetentionConfigs,
    ExternalLoggers = ExternalLoggerConfigs,
    User = UserConfigs,
    License = LicenseConfigs,
    ScanServer = ScanConfigs,
    MailServer = SmtpConfigs,
    NotificationCenter = NotificationConfigs,
    RetentionSettings = RetentionConfigs,
    LogManager = ExternalLoggerConfigs,
    UserAccounts = UserConfigs,
}
