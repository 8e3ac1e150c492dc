/*
 * Transfer types for discovered files. They cover the base fields of an object and the full file
 * record with its processing state, remediation and triggered actions, and scan results. They also
 * cover a version of a file and the scan-result row stored for it. Collections and nested detail
 * objects are created by initializers, so a new FileDto never starts with a null Progress,
 * FileProcessingDetails or action list. The scan result fields start null.
 */
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Fields every discovered object has; CloneToFileBase copies exactly these.
/// </summary>
[Serializable]
public class FileBaseDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public string ScanId { get; set; }
    public string Hash { get; set; }
    public FileTypeCategoryDto? FileTypeCategory { get; set; }
    public string? Extension { get; set; }
    public string ObjectStorageMetadata { get; set; }
    public long Size { get; set; }
    public DateTime LastModified { get; set; }
    public string PathForDisplay { get; set; }
    public string StorageLocation { get; set; }
}

/// <summary>
/// A file with its processing state and results. ScanResult is the parsed engine result;
/// CoreScanResultDto is the stored row it came from.
/// </summary>
[Serializable]
public class FileDto : FileBaseDto
{
    public string StorageId { get; set; }
    public string? ScanWorkflowSnapshotId { get; set; }
    public string? MetaDefenderCoreUrl { get; set; }
    public string ObjectIdentityId { get; set; }
    public string ObjectIdentityHash { get; set; }
    public bool SkippedScan { get; set; }
    public string? ScanResultId { get; set; }
    /// <summary>
    /// Starts as a new Progress with all three counters at zero.
    /// </summary>
    public Progress Progress { get; set; } = new();
    public ProcessingState ProcessingState { get; set; }
    public string? ExceptionDetails { get; set; }
    public DateTime Created { get; set; }
    public DateTime DiscoveryStarted { get; set; }
    public long DiscoveryStartedDaySec { get; set; }
    /// <summary>
    /// A new instance, not the shared Default, so its timestamps start at DateTime's default value.
    /// </summary>
    public FileProcessingDetails FileProcessingDetails { get; set; } = new();
    public bool HasAppliedRemediation { get; set; }
    public bool HasAppliedSanitization { get; set; }
    public bool HasFailedSanitization { get; set; }
    /// <summary>
    /// Starts as an empty list, as do ObjectTriggeredActions and CoreEngines.
    /// </summary>
    public List<ObjectRemediationActionDto> ObjectRemediationActions { get; set; } = [];
    public List<ObjectTriggeredAction> ObjectTriggeredActions { get; set; } = [];
    public string? TenantId { get; set; }
    public DateTime? LastUpdated { get; set; }
    public CoreScanResultFileDto? CoreScanResultDto { get; set; }
    public CoreScanResultDto? ScanResult { get; set; }
    public List<CoreEngine> CoreEngines { get; set; } = [];
}

/// <summary>
/// A FileDto with two more fields, Url and FileId.
/// </summary>
[Serializable]
public sealed class FileVersionDto : FileDto
{
    public string Url { get; set; }
    public string FileId { get; set; }
}

[Serializable]
public sealed class Progress
{
    public short Upload { get; set; }
    public short Scan { get; set; }
    public short ArchiveExtraction { get; set; }
}

[Serializable]
public sealed class FileProcessingDetails
{
    /// <summary>
    /// Returns the same instance on every access, with every timestamp set to
    /// DateTimeHelper.MinValueUtc and the spans and retry count at zero. Its properties are
    /// settable, so a change to it is seen by every later reader.
    /// </summary>
    public static FileProcessingDetails Default { get; } = new()
    {
        StreamingStartedTime = jalridex.mdcs.common.DateTimeHelper.MinValueUtc,
        StreamingCompletedTime = jalridex.mdcs.common.DateTimeHelper.MinValueUtc,
        ScanCompletedTime = jalridex.mdcs.common.DateTimeHelper.MinValueUtc,
        ProcessingFailedTime = jalridex.mdcs.common.DateTimeHelper.MinValueUtc
    };

    public DateTime StreamingStartedTime { get; set; }
    public DateTime StreamingCompletedTime { get; set; }
    public long StreamingTimeSpanMs { get; set; }
    public DateTime ScanCompletedTime { get; set; }
    public long ProcessingTimeSpanMs { get; set; }
    /// <summary>
    /// Unlike the other timestamps, this one is nullable.
    /// </summary>
    public DateTime? ProcessingFailedTime { get; set; }
    public short ProcessingRetryCount { get; set; }
}

[Serializable]
public sealed class ObjectRemediationActionDto
{
    public string Id { get; set; }
    public ObjectActionType ObjectActionType { get; set; }
    public ObjectActionState ObjectActionState { get; set; }
    public CdrObjectState? CdrObjectState { get; set; }
    /// <summary>
    /// Starts as an empty list, not null.
    /// </summary>
    public List<string> Exceptions { get; set; } = [];
    public string FileId { get; set; }
    public DateTime FileScanCompletedTime { get; set; }
    public string? RemediationId { get; set; }
    public DateTime? LastUpdated { get; set; }
    public string? TenantId { get; set; }
}

/// <summary>
/// Pairs a triggered action's type with its status.
/// </summary>
[Serializable]
public sealed class ObjectTriggeredAction
{
    public TriggeredActionStatus ActionStatus { get; set; }
    public TriggeredActionType TriggeredActionType { get; set; }
}

/// <summary>
/// The stored scan-result row of a file: the raw result JSON and the counters kept beside it.
/// </summary>
[Serializable]
public sealed class CoreScanResultFileDto
{
    public string Id { get; set; }
    /// <summary>
    /// Holds the raw result text. The counters below it are nullable, so a row may lack them.
    /// </summary>
    public string CoreScanResult { get; set; }
    public string CoreEnginesHash { get; set; }
    public ResultI ResultI { get; set; }
    public int ScanAllResultI { get; set; }
    public int? TotalDetections { get; set; }
    public int? Vulnerabilities { get; set; }
    public long? DlpVerdict { get; set; }
    public bool? HasVulnerability { get; set; }
    public SandboxVerdictDto? SandboxVerdict { get; set; }
    public string? ObjectIdentityId { get; set; }
    public string? TenantId { get; set; }
}
