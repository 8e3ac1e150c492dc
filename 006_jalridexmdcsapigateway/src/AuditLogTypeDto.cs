/*
 * Enumerates the kinds of audit log event as a data contract. Values are grouped by area in blocks
 * of hundreds: file discovery and scans from 0, processing lifecycle from 100, per-file
 * remediation outcomes from 200, storages from 300 with the security checklist at 350, settings
 * from 400, then reports, users, Core servers and pools, licenses, configuration, notifications,
 * external loggers, retention and API keys.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Because the enum is a data contract, only members marked with EnumMember belong to it, so
    /// any new member needs the attribute too.
    /// </summary>
    [DataContract]
    public enum AuditLogTypeDto
    {
        /// <summary>
        /// Every value is explicit and blocks leave gaps. A member can be added inside a block,
        /// such as 209 after AllowedFileMoved at 208, without shifting any existing number.
        /// </summary>
        [EnumMember] FileDiscovered = 0,
        [EnumMember] FileScanned = 1,
        [EnumMember] ProcessStarted = 100,
        [EnumMember] ProcessCompleted = 101,
        [EnumMember] ProcessCancelled = 102,
        [EnumMember] ProcessFailed = 103,
        [EnumMember] FileTagged = 200,
        [EnumMember] FileSanitizedKeptOriginal = 201,
        [EnumMember] FileSanitizedEncryptedOriginal = 202,
        [EnumMember] FileSanitizedDeletedOriginal = 203,
        [EnumMember] FileDecryption = 204,
        [EnumMember] BlockedFileMoved = 205,
        [EnumMember] BlockedFileDeleted = 206,
        [EnumMember] SanitizedFileMoved = 207,
        [EnumMember] AllowedFileMoved = 208,
        [EnumMember] StorageAdded = 300,
        [EnumMember] StorageUpdated = 301,
        [EnumMember] StorageRemoved = 302,
        [EnumMember] SecurityChecklistItem = 350,
        [EnumMember] SecurityChecklistVerified = 351,
        /// <summary>
        /// Settings events run from 400 to 418. Rtp stands alone at 400, and the tagging,
        /// remediation and blocking options start at 410.
        /// </summary>
        [EnumMember] Rtp = 400,
        [EnumMember] FileTagging = 410,
        [EnumMember] DeepCdrRemediation = 411,
        [EnumMember] SanitizedFilesRemediation = 412,
        [EnumMember] BlockedFilesRemediation = 413,
        [EnumMember] TreatFilesWithSensitiveDataAsBlocked = 414,
        [EnumMember] TreatFilesWithVulnerabilitiesAsBlocked = 415,
        [EnumMember] AllowedFilesRemediation = 416,
        [EnumMember] StrictBlockFilesStrategy = 417,
        [EnumMember] ConfigurableBlockFilesStrategy = 418,
        [EnumMember] ReportRemoved = 500,
        [EnumMember] LoggedIn = 600,
        [EnumMember] LoggedOut = 601,
        [EnumMember] UserCreated = 602,
        [EnumMember] UserRegistered = 603,
        [EnumMember] UserRoleUpdated = 604,
        [EnumMember] UserUpdated = 605,
        [EnumMember] UserRemoved = 606,
        [EnumMember] MetaDefenderCoreAdded = 700,
        [EnumMember] MetaDefenderCoreUpdated = 701,
        [EnumMember] MetaDefenderCoreRemoved = 702,
        /// <summary>
        /// Core pool events sit at 750 to 752, in the upper half of the 700 block used by
        /// individual Core servers.
        /// </summary>
        [EnumMember] CorePoolAdd = 750,
        [EnumMember] CorePoolUpdate = 751,
        [EnumMember] CorePoolRemove = 752,
        [EnumMember] OnlineLicenseActivated = 800,
        [EnumMember] OfflineLicenseActivated = 801,
        [EnumMember] LicenseDeactivated = 802,
        [EnumMember] ConfigurationImported = 900,
        [EnumMember] ConfigurationExported = 901,
        [EnumMember] Notifications = 950,
        [EnumMember] Smtp = 975,
        [EnumMember] ExternalLoggerAdd = 1000,
        [EnumMember] ExternalLoggerUpdate = 1001,
        [EnumMember] ExternalLoggerDelete = 1002,
        [EnumMember] DataRetention = 1100,
        [EnumMember] ApiKeyAdd = 1200,
        [EnumMember] ApiKeyUpdate = 1201,
        [EnumMember] ApiKeyDelete = 1202
    }
}
