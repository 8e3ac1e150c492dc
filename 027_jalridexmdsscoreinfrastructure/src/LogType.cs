/*
 * Fixes a numeric code for every auditable event, grouped into bands of about a hundred by area
 * such as files, processes, remediation, storage, users and licensing. Each member carries an
 * explicit value, so inserting or reordering members never renumbers existing codes. The trailing
 * members are aliases that reuse existing codes under other spellings and define no new events.
 */
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Because the values are plain ints, a cast such as (LogType)202 compiles and yields a value with
/// no name; Enum.IsDefined returns false for it.
/// </summary>
public enum LogType
{
    #region File Processing (1-99)

    /// <summary>
    /// Zero is the default of an unset LogType field, so an uninitialized value reads as
    /// FileDiscovered.
    /// </summary>
    FileDiscovered = 0,

    FileScanned = 1,

    FileDiscoveryFailed = 2,

    FileCancelled = 3,

    #endregion

    #region Process Workflow (100-199)

    ProcessStarted = 100,

    ProcessCompleted = 101,

    ProcessCancelled = 102,

    ProcessFailed = 103,

    ProcessStopped = 104,

    #endregion

    #region Remediation Actions (200-299)

    /// <summary>
    /// Remediation codes run from 200 to 222 with no member at 202; each kept, moved, copied or
    /// deleted outcome for allowed, blocked, sanitized and discovered files has its own code.
    /// </summary>
    FileTagged = 200,

    FileSanitizedKeptOriginal = 201,

    FileSanitizedDeletedOriginal = 203,

    FileDecryption = 204,

    BlockedFileMoved = 205,

    BlockedFileDeleted = 206,

    SanitizedFileMoved = 207,

    AllowedFileMoved = 208,

    BlockedFileCopied = 209,

    SanitizedFileCopied = 210,

    AllowedFileCopied = 211,

    BlockedFileKept = 212,

    AllowedFileKept = 213,

    SanitizedFileKept = 214,

    AllowedFileDeleted = 215,

    FileVersionsScanned = 216,

    DiscoveredFileDeleted = 217,

    DiscoveredFileMoved = 218,

    DiscoveredFileCopied = 219,

    DiscoveredFileKept = 220,

    SanitizedFileDeleted = 221,

    FileSanitizedEncryptedOriginal = 222,

    #endregion

    #region Storage Management (300-399)

    StorageAdded = 300,

    StorageUpdated = 301,

    StorageRemoved = 302,

    #endregion

    #region Governance (320-399)

    /// <summary>
    /// Governance codes start at 320, so a numeric check for 300 to 399 matches these as well as
    /// the storage codes.
    /// </summary>
    GroupAdded = 320,

    GroupUpdated = 321,

    GroupRemoved = 322,

    AccountAdded = 330,

    AccountUpdated = 331,

    AccountRemoved = 332,

    SecurityChecklistItem = 350,

    SecurityChecklistVerified = 351,

    #endregion

    #region Automations (400-499)

    /// <summary>
    /// Automation codes start with Rtp at 400, then run from 410 to 419 with no members between 401
    /// and 409.
    /// </summary>
    Rtp = 400,

    FileTagging = 410,

    DeepCdrRemediation = 411,

    SanitizedFilesRemediation = 412,

    BlockedFilesRemediation = 413,

    TreatFilesWithSensitiveDataAsBlocked = 414,

    TreatFilesWithVulnerabilitiesAsBlocked = 415,

    AllowedFilesRemediation = 416,

    StrictBlockFilesStrategy = 417,

    ConfigurableBlockFilesStrategy = 418,

    DeletedEmptyFolders = 419,

    #endregion

    #region User Management (600-699)

    LoggedIn = 600,

    LoggedOut = 601,

    UserCreated = 602,

    UserRegistered = 603,

    UserRoleUpdated = 604,

    UserUpdated = 605,

    UserRemoved = 606,

    #endregion

    #region Scan Instance (700-799)

    ScanInstanceAdd = 700,

    ScanInstanceUpdate = 701,

    ScanInstanceDelete = 702,

    ScanInstanceImport = 703,

    /// <summary>
    /// Scan pool codes 750 to 753 parallel the scan instance codes 700 to 703; in both, and in the
    /// scan and schedule bands, the last digit 0, 1, 2, 3 means add, update, delete, import.
    /// </summary>
    ScanPoolAdd = 750,

    ScanPoolUpdate = 751,

    ScanPoolDelete = 752,

    ScanPoolImport = 753,

    #endregion

    #region Licensing (800-899)

    OnlineLicenseActivated = 800,

    OfflineLicenseActivated = 801,

    LicenseDeactivated = 802,

    #endregion

    #region Configuration (900-999)

    ConfigurationImported = 900,

    ConfigurationExported = 901,

    #endregion

    #region Notifications (950-999)

    Notifications = 950,

    Smtp = 975,

    #endregion

    #region External Logger (1000-1099)

    ExternalLoggerAdd = 1000,

    ExternalLoggerUpdate = 1001,

    ExternalLoggerDelete = 1002,

    #endregion

    #region Retention (1100-1199)

    DataRetention = 1100,

    #endregion

    #region API Key Management (1200-1299)

    ApiKeyAdd = 1200,

    ApiKeyUpdate = 1201,

    ApiKeyDelete = 1202,

    #endregion

    #region SSO Configuration (1300-1399)

    SsoConfiguration = 1300,

    #endregion

    #region Workflow Management (1400-1499)

    WorkflowAdd = 1400,

    WorkflowUpdate = 1401,

    WorkflowDelete = 1402,

    WorkflowSetDefault = 1403,

    WorkflowImport = 1404,

    WorkflowTechnologies = 1410,

    #endregion

    #region Scan Management (1500-1599)

    ScanAdd = 1500,

    ScanUpdate = 1501,

    ScanDelete = 1502,

    ScanImport = 1503,

    OnDemandScanRequest = 1600,

    #endregion

    #region Report Management (1700-1799)

    ReportGenerated = 1700,

    ReportRemoved = 1701,

    #endregion

    #region Tour And Usage Statistics (1800-1899)

    TourFinalized = 1800,

    #endregion

    #region Scan Schedule Management (1900-1999)

    ScanScheduleAdd = 1900,

    ScanScheduleUpdate = 1901,

    ScanScheduleDelete = 1902,

    ScanScheduleImport = 1903,

    ScanScheduleSkip = 1904,

    #endregion

    #region Encryption (2000-2099)

    Encryption = 2000,

    #endregion

    #region Remediation (2100-2199)

    /// <summary>
    /// Remediation configuration codes start at 2101; 2100 has no member.
    /// </summary>
    RemediationAdd = 2101,

    RemediationUpdate = 2102,

    RemediationDelete = 2103,

    #endregion

    #region Certificates (2200-2299)

    Certificates = 2200,

    #endregion

    #region Telemetry (2300-2399)

    Telemetry = 2300,

    #endregion

    #region ABAC (2400-2499)

    /// <summary>
    /// Role changes use 2400 to 2403; permission changes and bulk role replacement use 2410 to
    /// 2412.
    /// </summary>
    AbacRoleAssigned = 2400,
    AbacRoleRemoved = 2401,
    AbacRoleCreated = 2402,
    AbacRoleDeleted = 2403,
    AbacPermissionAssigned = 2410,
    AbacPermissionRemoved = 2411,
    AbacRolesReplaced = 2412,

    #endregion
    /// <summary>
    /// Each alias below equals an existing member, so both names compare equal and parse to the
    /// same code. A switch cannot list an alias and its target as separate case labels, since the
    /// compiler rejects duplicate case values, and ToString may return either name, so persisted
    /// names should not depend on which one appears.
    /// </summary>
    AllowedFileRemediationMove = AllowedFileMoved,
    AllowedFileRemediationCopy = AllowedFileCopied,
    AllowedFileRemediationDelete = AllowedFileDeleted,
    AllowedFileRemediationAcknowledge = AllowedFileKept,
    BlockedFileRemediationMove = BlockedFileMoved,
    BlockedFileRemediationCopy = BlockedFileCopied,
    BlockedFileRemediationDelete = BlockedFileDeleted,
    BlockedFileRemediationAcknowledge = BlockedFileKept,
    SanitizedFileRemediationMove = SanitizedFileMoved,
    SanitizedFileRemediationCopy = SanitizedFileCopied,
    SanitizedFileRemediationDelete = SanitizedFileDeleted,
    SanitizedFileRemediationAcknowledge = SanitizedFileKept,
    DiscoveredFileRemediationMove = DiscoveredFileMoved,
    DiscoveredFileRemediationCopy = DiscoveredFileCopied,
    DiscoveredFileRemediationDelete = DiscoveredFileDeleted,
    DiscoveredFileRemediationAcknowledge = DiscoveredFileKept,
    /// <summary>
    /// These two map to 200 and 216.
    /// </summary>
    FileRemediationsTagsApplied = FileTagged,
    ScanFileVersionsPerformed = FileVersionsScanned,
    /// <summary>
    /// Underscore spellings map onto 700 to 703 and 750 to 753, so Enum.Parse with either spelling
    /// gives the same value.
    /// </summary>
    Scaninstance_Add = ScanInstanceAdd, Scaninstance_Update = ScanInstanceUpdate, Scaninstance_Delete = ScanInstanceDelete, Scaninstance_Import = ScanInstanceImport,
    Scanpool_Add = ScanPoolAdd, Scanpool_Update = ScanPoolUpdate, Scanpool_Delete = ScanPoolDelete, Scanpool_Import = ScanPoolImport,
    // Names the workflow manager (061) uses.
    WorkflowAdded = WorkflowAdd, WorkflowUpdated = WorkflowUpdate, WorkflowDeleted = WorkflowDelete, WorkflowSetAsDefault = WorkflowSetDefault,
    /// <summary>
    /// RtpScanModified resolves to 400, the Rtp automation code, not a workflow code.
    /// </summary>
    WorkflowImported = WorkflowImport, WorkflowTechnologiesUpdated = WorkflowTechnologies, RtpScanModified = Rtp,
    /// <summary>
    /// These map onto the 1500 to 1503 scan codes.
    /// </summary>
    ScanAdded = ScanAdd, ScanUpdated = ScanUpdate, ScanDeleted = ScanDelete, ScanImported = ScanImport,
}
