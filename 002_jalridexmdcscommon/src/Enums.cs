/*
 * Shared enumerations and string constants for protocols, priorities, sorting, scan verdicts,
 * hashing and event consumers. Several enums declare alias members that share another member's
 * value, so the number, not the name, identifies a choice.
 */
namespace jalridex.mdcs.common;

public enum CommonGrpcClientType
{
    Smb,
    Sftp,
    Nfs
}

public enum DownloadProtocol
{
    Rest,
    Grpc,
    Sdk,
    DockerImage,
    RestNoSize,
    RestNetworkCredentials,
    CloudAzure,
    Cloudflare,
    /// <summary>
    /// Token has the same value (5) as RestNetworkCredentials, so the two compare equal and one
    /// switch cannot have case labels for both.
    /// </summary>
    Token = RestNetworkCredentials
}

public enum MessagePriority
{
    /// <summary>
    /// The explicit, increasing values let priorities be compared numerically, for example High (2)
    /// &gt; Low (0).
    /// </summary>
    Low = 0,
    Medium = 1,
    High = 2,
}

public enum ProcessErrorType
{
    Discovery, 
    Scanning,
    Internal,
}

public enum SortingOrder
{
    Ascending,
    Descending,
    /// <summary>
    /// Asc and Desc equal Ascending (0) and Descending (1), so both spellings parse to the same
    /// value.
    /// </summary>
    Asc = Ascending,
    Desc = Descending
}

// These must be in alignment with MdCore
public enum ScanInstanceResultI
{
    /// <summary>
    /// The values are fixed and not contiguous (4–6, 11, 35 and 37 are unused), so members must not
    /// be derived by arithmetic or treated as a dense range.
    /// </summary>
    NoThreatDetected = 0,
    Infected = 1,
    Suspicious = 2,
    Failed = 3,                                     // General Failure
    Allowlisted = 7,                                // Approved By Administrator
    Blocklisted = 8,                                // Denied By Administrator
    ExceededArchiveDepth = 9,
    NotScanned = 10,
    EncryptedArchive = 12,
    ExceededArchiveSize = 13,
    ExceededArchiveFileNumber = 14,
    PasswordProtectedDocument = 15,
    ExceededArchiveTimeout = 16,
    Mismatch = 17,
    PotentiallyVulnerableFile = 18,
    Cancelled = 19,
    SensitiveDataFound = 20,
    YaraRuleMatched = 21,
    PotentiallyUnwanted = 22,
    UnsupportedFileType = 23,
    ExtractionFailed = 24,
    ScanFailed = 25,
    SuspiciousVerdictbySandbox = 26,
    LikelyMaliciousVerdictbySandbox = 27,
    MaliciousVerdictbySandbox = 28,
    BlockedVerdictbySandbox = 29,
    BlockedVerdictbyDeepCdr = 30,
    GlobalTimeoutExceeded = 31,
    VulnerableVerdictbySbom = 32,
    NonVulnerableVerdictbySbom = 33,
    BlockedVerdictbySbom = 34,
    BlockedbyPostAction = 36,
    KnownBad = 38,
    KnownGood = 39,
    Unknown = 40,
    AllowedVerdictbyCoo = 41,
    BlockedVerdictbyCoo = 42,
    UnknownVerdictbyCoo = 43,
    
    // The same verdicts as spelled by the remediation service.
    NoThreat = NoThreatDetected,
    /// <summary>
    /// Each alias shares its counterpart's value; for example, SuspiciousVerdictBySandbox and
    /// SuspiciousVerdictbySandbox are both 26. ToString on such a value may therefore return either
    /// name.
    /// </summary>
    SuspiciousVerdictBySandbox = SuspiciousVerdictbySandbox,
    LikelyMaliciousVerdictBySandbox = LikelyMaliciousVerdictbySandbox,
    MaliciousVerdictBySandbox = MaliciousVerdictbySandbox,
    BlockedVerdictBySandbox = BlockedVerdictbySandbox,
    BlockedVerdictByDeepCdr = BlockedVerdictbyDeepCdr,
    VulnerableVerdictBySBOM = VulnerableVerdictbySbom,
    NonVulnerableVerdictBySBOM = NonVulnerableVerdictbySbom,
    BlockedVerdictBySBOM = BlockedVerdictbySbom,
    BlockedByPostAction = BlockedbyPostAction,
    AllowedVerdictByCoo = AllowedVerdictbyCoo,
    BlockedVerdictByCoo = BlockedVerdictbyCoo,
    UnknownVerdictByCoo = UnknownVerdictbyCoo,

    InProgress = 255,
    //> 1000 MdSvc-only:
    Error = 1000,                                   // Unable to scan
    SkipProcessingFastSymlink = 1014,
    NullResult = 9999,
}

public enum PasswordHashAlgorithm
{
    HmacSha512,
    Pbkdf2,
    Sha256Legacy,
    Scrypt,
    Argon2id
}

public enum HashingAlgorithm
{
    Sha256,
    Sha512,
    MD5,
    /// <summary>
    /// Md5 equals MD5 (2), so both spellings parse to the same member.
    /// </summary>
    Md5 = MD5
}

public static class EventConsumers
{
    /// <summary>
    /// Const values are compiled into the assemblies that use them, so changing one requires
    /// rebuilding those assemblies.
    /// </summary>
    public const string Mdss = "MDSS";
    public const string Mdssc = "MDSSC";
    public const string Mft = "MFT";
}

public static class PlatformEventConsumers
{
    public const string LoggingService = "Logging Service";
    public const string ScanningService = "Scanning Service";
    public const string WorkflowManager = "Workflow Manager";
    public const string NotificationService = "Notification Service";
    public const string IdentityService = "Identity Service";
    public const string JobDispatcher = "Job Dispatcher";
}
