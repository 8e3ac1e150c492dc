/*
 * Event kinds written to the log, grouped into numbered ranges. The ranges cover files, processes,
 * post actions, storages, checklist, settings, reports, users, cores, pools, licenses,
 * configuration, notifications, loggers, retention, API keys and sign-on.
 */
namespace jalridex.mdcs.models;

public enum LogType
{
    FileDiscovered,
    FileScanned,
    FileDiscoveryFailed,
    /// <summary>
    /// Members after an explicit value count on from it, so ProcessCompleted is 101 and
    /// ProcessFailed is 103.
    /// </summary>
    ProcessStarted = 100,
    ProcessCompleted,
    ProcessCancelled,
    ProcessFailed,
    FileTagged = 200,
    FileSanitizedKeptOriginal,
    FileSanitizedEncryptedOriginal,
    FileSanitizedDeletedOriginal,
    FileDecryption,
    BlockedFileMoved,
    BlockedFileDeleted,
    SanitizedFileMoved,
    AllowedFileMoved,
    StorageAdded = 300,
    StorageUpdated,
    StorageRemoved,
    SecurityChecklistItem = 350,
    SecurityChecklistVerified,
    /// <summary>
    /// Rtp is 400, then FileTagging jumps to 410 and the eight members after it take 411 to 418.
    /// </summary>
    Rtp = 400,
    FileTagging = 410,
    DeepCdrRemediation,
    SanitizedFilesRemediation,
    BlockedFilesRemediation,
    TreatFilesWithSensitiveDataAsBlocked,
    TreatFilesWithVulnerabilitiesAsBlocked,
    AllowedFilesRemediation,
    StrictBlockFilesStrategy,
    ConfigurableBlockFilesStrategy,
    ReportRemoved = 500,
    LoggedIn = 600,
    LoggedOut,
    UserCreated,
    UserRegistered,
    UserRoleUpdated,
    UserUpdated,
    UserRemoved,
    MetaDefenderCoreAdd = 700,
    MetaDefenderCoreUpdate,
    MetaDefenderCoreRemove,
    CorePoolAdd = 750,
    CorePoolUpdate,
    CorePoolRemove,
    OnlineLicenseActivated = 800,
    OfflineLicenseActivated,
    LicenseDeactivated,
    ConfigurationImported = 900,
    ConfigurationExported,
    Notifications = 950,
    Smtp = 975,
    ExternalLoggerAdd = 1000,
    ExternalLoggerUpdate,
    ExternalLoggerDelete,
    DataRetention = 1100,
    ApiKeyAdd = 1200,
    ApiKeyUpdate,
    ApiKeyDelete,
    SsoConfiguration = 1300
}
