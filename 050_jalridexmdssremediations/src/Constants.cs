/*
 * Holds the numeric codes the remediation service shares: action kinds, states and results, object
 * identity kinds, storage vendors and protocols, scan, processing, database event and tag kinds,
 * plus one retry constant. Many members are aliases of earlier ones, so those names are
 * interchangeable once stored. ProtocolType's repository members are cast from VendorType, so the
 * two enums agree only from 100 to 116. System.ComponentModel supplies the Category attribute used
 * on ProtocolType.
 */
using System.ComponentModel;

namespace jalridex.mdss.remediations;

public static class RemediationConstants
{
    /// <summary>
    /// Being const, its value is compiled into each assembly that reads it, so a change reaches
    /// those assemblies only when they are rebuilt.
    /// </summary>
    public const int RemediationRetryCount = 2;
}

/// <summary>
/// Tagging is 0, MoveSanitized jumps to 5, and each later member counts up by one, so
/// DeleteOriginal is 7 and SanitizationFailed is 25; inserting a member renumbers everything after
/// it.
/// </summary>
public enum RemediationActionType
{
    Tagging,
    MoveSanitized = 5,
    MoveAllowed,
    DeleteOriginal,
    MoveBlocked,
    CopyAllowed,
    CopyBlocked,
    CopySanitized,
    KeepAllowed,
    KeepBlocked,
    KeepSanitized,
    ScanFileVersions,
    MovedDiscovered,
    CopyDiscovered,
    KeepDiscovered,
    DeleteSanitized,
    CopiedOriginal,
    CopiedOriginalAfterQuarantine,
    KeptOriginal,
    KeptOriginalAfterQuarantine,
    MoveAllowedAfterQuarantine,
    SanitizationFailed,
    /// <summary>
    /// These aliases add no values. AllowedMove equals MoveAllowed (6), Delete and
    /// DiscoveryObjectDeleted equal DeleteOriginal (7), and both IsaBackup names equal
    /// CopySanitized (11), so a switch cannot list an alias and its target as separate cases.
    /// </summary>
    AllowedMove = MoveAllowed,
    AllowedCopy = CopyAllowed,
    AllowedKeep = KeepAllowed,
    BlockedObjectCopyFailed = CopyBlocked,
    BlockedObjectMoveFailed = MoveBlocked,
    BlockedObjectIsaBackupFailed = CopySanitized,
    Delete = DeleteOriginal,
    DiscoveryObjectCopied = CopyDiscovered,
    DiscoveryObjectMoved = MovedDiscovered,
    DiscoveryObjectDeleted = DeleteOriginal,
    DiscoveryObjectIsaBackup = CopySanitized,
    /// <summary>
    /// Fixed at 100 and 101, apart from the 0 to 25 range above.
    /// </summary>
    RemoveFromListSending = 100,
    RemoveFromListDownload = 101,
}

/// <summary>
/// Numbered apart from RemediationActionType. Here 5 is AllowedMoved and ScanFileVersions is 21,
/// while there 5 is MoveSanitized and ScanFileVersions is 15, so casting one enum to the other does
/// not match names.
/// </summary>
public enum ObjectMessageRemediationActionType
{
    Tagging,
    AllowedMoved = 5,
    BlockedMoved,
    BlockedDelete,
    AllowedSanitizedMoved,
    AllowedCopied,
    BlockedCopied,
    AllowedSanitizedCopied,
    AllowedSanitizedDeleted,
    AllowedDeleted,
    AllowedKept,
    BlockedKept,
    AllowedSanitizedKept,
    BlockedSanitizedCopied,
    BlockedSanitizedMoved,
    BlockedSanitizedDeleted,
    BlockedSanitizedKept,
    ScanFileVersions,
    DiscoveredMoved,
    DiscoveredCopied,
    DiscoveredKept,
    DiscoveredDelete,
    SoftDelete = 100,
    PackageDelete,
    Copy
}

/// <summary>
/// No member has value 2: CannotBeApplied is set to 3 and Error follows as 4.
/// </summary>
public enum ObjectMessageRemediationActionState
{
    NotApplied,
    Applied,
    CannotBeApplied = 3,
    Error
}

/// <summary>
/// The three aliases leave just 0 for success, 1 for error and 2 for cancelled.
/// </summary>
public enum RemediationResult
{
    Success,
    Error,
    Cancelled,
    Successful = Success,
    Failed = Error,
    Fail = Error,
}

/// <summary>
/// Values are sparse: Original 0, CdrSanitized 1, CdrOriginal 4, CdrDeleted 5, RollbackToOriginal
/// 6, CdrMoved 8, AutoAnalysis 10 and TemporaryObject 99. Deleted and Clean alias 5 and 1.
/// </summary>
public enum ObjectIdentityType
{
    Original,
    CdrSanitized,
    CdrOriginal = 4,
    CdrDeleted,
    RollbackToOriginal,
    CdrMoved = 8,
    TemporaryObject = 99,
    Deleted = CdrDeleted,
    Clean = CdrSanitized,
    AutoAnalysis = 10,
}

/// <summary>
/// Vendors take implicit values 0 to 22 in declared order, so reordering them changes stored
/// numbers.
/// </summary>
public enum VendorType
{
    AmazonS3,
    OneDrive,
    Box,
    DellIsilon,

    AzureFiles,
    SmbCompatible,

    S3Compatible,
    AzureBlob,
    AlibabaCloud,
    GoogleCloud,
    Sftp,
    SharePoint,
    Nfs,
    Wasabi,
    OracleCloud,
    NetAppOntap,
    Cubbit,
    Mft,
    SharepointOnPrem,
    Ftp,
    Oracle,
    NfsSisl,
    ScalityRing,

    // Repository storages
    GitHub = 100,
    DockerHub,
    Bitbucket,
    AmazonEcr,
    Quay,
    JFrogContainer,
    JFrogBinary,
    AzureAcr,
    GitLabSource,
    GitLabContainer,
    Svn,
    AzureDevOpsSource,
    AzureDevOpsBinary,

    // Other
    DirectFile,

    /// <summary>
    /// Counting on from GitHub at 100, DirectFile is 113 and these three are 114 to 116.
    /// ProtocolType copies values 100 to 116 by cast, so a new member here has no protocol
    /// counterpart until one is added there.
    /// </summary>
    NexusBinary,
    Gitea,
    Harbor
}

public enum RemediationScheduleState
{
    NotScheduled,
    Scheduled,
    Cancelled,
    Aborted,
    RemediationPending = Scheduled,
    RemediationsCompleted = NotScheduled,
    IgnoreRemediate = Aborted,
}

public enum ScanInstanceType
{
    MdCore,
    MdCloud
}

public enum ScanTypeMessage
{
    Instant,
    Scheduled,
    RealTime
}

public enum ObjectTriggeredActionStatus
{
    NotStarted,
    InProgress,
    Completed
}

public enum ObjectTriggeredActionType
{
    RevertEncryption
}

/// <summary>
/// Below 100 these numbers follow this enum's own order, not VendorType's: Sftp is 8 here but 10
/// there.
/// </summary>
public enum ProtocolType
{
    /// <summary>
    /// Indicates that the underlying protocol is SMB.
    /// </summary>
    Smb,

    /// <summary>
    /// Indicates that the underlying protocol is MS GRAPH
    /// </summary>
    GraphSdk,

    /// <summary>
    /// Indicates that the underlying protocol is Box
    /// </summary>
    BoxSdk,

    /// <summary>
    /// The category is metadata only. These four members keep slots 3 to 6, and removing one would
    /// shift AzureFilesSdk (7) through OracleSdk (13).
    /// </summary>
    [Category("Deprecated")]
    AwsSdk,

    [Category("Deprecated")]
    AzureBlobSdk,

    [Category("Deprecated")]
    AlibabaCloudSdk,

    [Category("Deprecated")]
    GoogleCloudSdk,

    /// <summary>
    /// Indicates that the underlying protocol is Azure Files
    /// </summary>
    AzureFilesSdk, 

    /// <summary>
    /// Indidicates that the underlying protocol is Sftp
    /// </summary>
    Sftp, 

    /// <summary>
    /// /// Indicates that the underlying protocol is NFS
    /// </summary>
    Nfs,

    /// <summary>
    /// Indicates that the underlying vendor is MFT
    /// </summary>
    Mft,

    /// <summary>
    /// Indicates that the underlying vendor is Sharepoint On Premise
    /// </summary>
    SharepointOnPrem,

    /// <summary>
    /// Indicates that the underlying vendor is Ftp
    /// </summary>
    Ftp,

    /// <summary>
    /// Indicates that the underlying vendor is Oracle Cloud
    /// </summary>
    OracleSdk,

    // Repositories
    [Category("Repository")]
    GitHubSdk = (int)VendorType.GitHub,

    [Category("Repository")]
    DockerHubSdk = (int)VendorType.DockerHub,

    [Category("Repository")]
    BitbucketSdk = (int)VendorType.Bitbucket,

    [Category("Repository")]
    AmazonEcrSdk = (int)VendorType.AmazonEcr,

    [Category("Repository")]
    QuaySdk = (int)VendorType.Quay,

    [Category("Repository")]
    JFrogContainerSdk = (int)VendorType.JFrogContainer,

    [Category("Repository")]
    JFrogBinarySdk = (int)VendorType.JFrogBinary,

    [Category("Repository")]
    AzureAcrSdk = (int)VendorType.AzureAcr,

    [Category("Repository")]
    GitLabSourceSdk = (int)VendorType.GitLabSource,

    [Category("Repository")]
    GitLabContainerSdk = (int)VendorType.GitLabContainer,

    [Category("Repository")]
    SvnSdk = (int)VendorType.Svn,

    [Category("Repository")]
    AzureDevOpsSourceSdk = (int)VendorType.AzureDevOpsSource,

    [Category("Repository")]
    AzureDevOpsBinarySdk = (int)VendorType.AzureDevOpsBinary,

    [Category("Repository")]
    DirectFile = (int)VendorType.DirectFile,

    [Category("Repository")]
    NexusBinarySdk = (int)VendorType.NexusBinary,

    [Category("Repository")]
    GiteaSdk = (int)VendorType.Gitea,

    [Category("Repository")]
    HarborSdk = (int)VendorType.Harbor,
}

public enum ProcessingType
{
    OnDemand,
    RealTime
}

/// <summary>
/// Copied and General are fixed at 7 and 8, leaving 5 and 6 unnamed.
/// </summary>
public enum IdentityActionRemediationType
{
    Moved,
    Deleted,
    Renamed,
    TemporaryObject,
    Sanitized,
    Copied = 7,
    General = 8,
}

public enum PreProcessRemediationResult
{
    Success,
    Error,
    Cancelled,
    /// <summary>
    /// ContinueRemediation is Success (0), so the two results cannot be told apart.
    /// </summary>
    ContinueRemediation = Success,
}

public enum PostProcessRemediationResult
{
    Success,
    Error,
    Cancelled
}

public enum ObjectIdentityDbEventType
{
    GetObjectIdentityDbRequest,
    CreateAndLinkObjectIdentityDbRequest,
    UpdateObjectIdentityActionsDbRequest,
    DeleteObjectIdentityDbRequest,
    UpdateObjectIdentityDbRequest,
    UpdateObjectIdentityAndActionsDbRequest,
    /// <summary>
    /// Every alias equals one of the six base values 0 to 5, so Get, GetObjectIdentity and
    /// ObjectIdentity are all 0 and UpdateActions is 2.
    /// </summary>
    GetObjectIdentityDbRequestRpc = GetObjectIdentityDbRequest,
    CreateObjectIdentityDbRequestRpc = CreateAndLinkObjectIdentityDbRequest,
    AddRemediationActionToObjectIdentityDbRequestRpc = UpdateObjectIdentityActionsDbRequest,
    DeleteObjectIdentityDbRequestRpc = DeleteObjectIdentityDbRequest,
    UpdateObjectIdentityDbRequestRpc = UpdateObjectIdentityDbRequest,
    UpdateObjectIdentityAndActionsRequestRpc = UpdateObjectIdentityAndActionsDbRequest,
    // Names the remediation workers use.
    Get = GetObjectIdentityDbRequest,
    GetObjectIdentity = GetObjectIdentityDbRequest,
    ObjectIdentity = GetObjectIdentityDbRequest,
    Create = CreateAndLinkObjectIdentityDbRequest,
    UpdateActions = UpdateObjectIdentityActionsDbRequest,
    UpdateObjectIdentityActions = UpdateObjectIdentityActionsDbRequest,
}

public enum ObjectInformationDbEventType
{
    UpdateObjectInformationDbRequest,
    UpdateObjectInformationDbRequestRpc = UpdateObjectInformationDbRequest,
    Update = UpdateObjectInformationDbRequest,
}

/// <summary>
/// The three aliases reuse 0 to 2, so only three distinct tag values exist.
/// </summary>
public enum TagType
{
    MetaDefenderResult,
    MetaDefenderFileId,
    MetaDefenderAnalysisTimestamp,
    // Names the remediation workers use.
    CustomProcessingResult = MetaDefenderResult,
    ObjectIdentity = MetaDefenderFileId,
    Timestamp = MetaDefenderAnalysisTimestamp,
}
