/*
 * Nested data holders for one scanned item: a root object keyed by a required DataId that carries
 * optional sections for extracted files, per-engine scan results, file hashes and type, a verdict
 * with grouped signals, processing details and vulnerability findings. The types hold no logic and
 * are linked only by reference, so a reader walks down from the root, e.g. VulnerabilityInfo →
 * VulnerabilityInfoResult → DetectedProduct → Vulnerability → VulnerabilityDetails → Cvss. Members
 * marked required must be set in any object initializer, while nullable sections may be absent and
 * need null checks before use.
 */
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Root result for one scanned item. DataId is its only required member, so an initializer compiles
/// with just that set and every section below may be missing.
/// </summary>
public sealed class CoreScanResultDto
{
    public ExtractedFiles? ExtractedFiles { get; set; }
    public ScanResults? ScanResults { get; set; }
    public FileInfo? FileInfo { get; set; }
    public FileScanInfo? FileScanInfo { get; set; }
    public ProcessInfo? ProcessInfo { get; set; }
    public required string DataId { get; set; }
    public DlpInfo? DlpInfo { get; set; }
    public SbomInfo? SbomInfo { get; set; }
    public VulnerabilityInfo? VulnerabilityInfo { get; set; }
    public string? SessionCookie { get; set; }
    /// <summary>
    /// These four are declared non-nullable but are not required, so an initializer that omits one
    /// leaves it null at run time.
    /// </summary>
    public FileTypeInfo FileTypeInfo { get; set; }
    public string ScanInstanceUrl { get; set; }
    public string ScanWorkflowSnapshotId { get; set; }
    public IEnumerable<CoreEngine> CoreEngines { get; set; }
}

/// <summary>
/// Engine identity and versions, DefinitionTime included, are kept as raw strings; nothing here
/// parses or orders them.
/// </summary>
public sealed class CoreEngine
{
    public string EngineId { get; set; }
    
    public string EngineName { get; set; }
    
    public string EngineVersion { get; set; }
    
    public string DbVersion { get; set; }
    
    public string DefinitionTime { get; set; }
}

/// <summary>
/// UserAgent, Profile and BlockedReason must be set on creation even when empty; ProcessingTime and
/// QueueTime are plain doubles whose unit this type does not fix.
/// </summary>
public sealed class ProcessInfo
{
    public PostProcessing? PostProcessing { get; set; }
    public int ProgressPercentage { get; set; }
    public required string UserAgent { get; set; }
    public required string Profile { get; set; }
    public string? Result { get; set; }
    public required string BlockedReason { get; set; }
    public bool FileTypeSkippedScan { get; set; }
    public double ProcessingTime { get; set; }
    public double QueueTime { get; set; }
    public ResultI? ResultI { get; set; }
}

public sealed class PostProcessing
{
    /// <summary>
    /// Ran and failed actions are each held as one string, not as a collection.
    /// </summary>
    public required string ActionsRan { get; set; }
    public required string ActionsFailed { get; set; }
    public string? ConvertedTo { get; set; }
    public string? CopyMoveDestination { get; set; }
    public string? ConvertedDestination { get; set; }
    public SanitizationDetails? SanitizationDetails { get; set; }
}

/// <summary>
/// The only type in this file carrying [Serializable], which matters to serializers that check for
/// that attribute.
/// </summary>
[Serializable]
public sealed class SanitizationDetails
{
    public string FailureCategory { get; set; }
    public string Details { get; set; }
}

public sealed class FileTypeInfo
{
    public FileInfoExtended? FileInfoExtended { get; set; }
}

/// <summary>
/// Unlike every other type here it is not sealed, so it can be subclassed.
/// </summary>
public class FileInfoExtended
{
    public string? Extensions { get; set; }
    public string? GroupId { get; set; }
    public string? TypeId { get; set; }
}

public sealed class FileInfo
{
    public long FileSize { get; set; }
    public required string UploadTimestamp { get; set; }
    public required string Md5 { get; set; }
    public required string Sha1 { get; set; }
    public required string Sha256 { get; set; }
    public required string FileTypeCategory { get; set; }
    public required string FileTypeDescription { get; set; }
    public required string FileTypeExtension { get; set; }
    public required string DisplayName { get; set; }
    /// <summary>
    /// Defaults to "Unknown" when an initializer leaves it out; because it is nullable, an explicit
    /// null still replaces that default.
    /// </summary>
    public string? FileTypeId { get; set; } = "Unknown";
}

public sealed class FileScanInfo
{
    public FileScanInfoFinalVerdict? FinalVerdict { get; set; }
    public FileScanInfoOverviewReport? OverviewReport { get; set; }
    public string? ErrorCategory { get; set; }
    public int? ErrorCode { get; set; }
    public string? ErrorDetails { get; set; }
}

/// <summary>
/// Blocked is a nullable bool with three states: blocked, not blocked and not reported. Confidence
/// and ThreatLevel are required floats with no range check here.
/// </summary>
public sealed class FileScanInfoFinalVerdict
{
    public bool? Blocked { get; set; }
    public required string Verdict { get; set; }
    public required float Confidence { get; set; }
    public required float ThreatLevel { get; set; }
}

/// <summary>
/// Report → groups → signals: each group carries its own Verdict beside the final verdict, and each
/// signal's Strength is an unchecked float.
/// </summary>
public sealed class FileScanInfoOverviewReport
{
    public required string AnalysisState { get; set; }
    public required IEnumerable<FileScanInfoSignalGroup> SignalGroups { get; set; }
}

public sealed class FileScanInfoSignalGroup
{
    public required string Description { get; set; }
    public required string Verdict { get; set; }
    public required IEnumerable<FileScanInfoSignal> Signals { get; set; }
}

public sealed class FileScanInfoSignal
{
    public required string OriginType { get; set; }
    public required string SignalReadable { get; set; }
    public required float Strength { get; set; }
}

/// <summary>
/// ScanAllResultI pairs a number with the ScanAllResultA string. TotalDetections is nullable while
/// TotalAvs is not, so an unset TotalAvs reads as 0. DataId repeats the root's DataId and nothing
/// here checks that they match.
/// </summary>
public sealed class ScanResults
{
    public required List<EngineResult> ScanDetails { get; set; }
    public required string DataId { get; set; }
    public int ScanAllResultI { get; set; }
    public required string ScanAllResultA { get; set; }
    public required string StartTime { get; set; }
    public double TotalTime { get; set; }
    public int TotalAvs { get; set; }
    public int? TotalDetections { get; set; }
    public int ProgressPercentage { get; set; }
}

public sealed class EngineResult
{
    public required string EngineName { get; set; }
    public required string ThreatFound { get; set; }
    public int ScanResultI { get; set; }
    public required string DefTime { get; set; }
    public double ScanTime { get; set; }
    public required string EngId { get; set; }
    public double WaitTime { get; set; }
}

public sealed class ExtractedFiles
{
    public required string DataId { get; set; }
    /// <summary>
    /// All counts are nullable, so null means not reported rather than zero.
    /// </summary>
    public int? ScanResultI { get; set; }
    public int? DetectedBy { get; set; }
    public int? FilesExtractedCount { get; set; }
    public int? TotalExtractedFiles { get; set; }
}

public sealed class VulnerabilityInfo
{
    public VulnerabilityInfoResult? VulnerabilityInfoResult { get; set; }
}

/// <summary>
/// Code, Method and Timing are nullable longs, while TimeStamp is a required string that arrives
/// unparsed.
/// </summary>
public sealed class VulnerabilityInfoResult
{
    public long? Code { get; set; }
    public required string Hash { get; set; }
    public long? Method { get; set; }
    public required string TimeStamp { get; set; }
    public long? Timing { get; set; }
    public DetectedProduct? DetectedProduct { get; set; }
}

public sealed class DetectedProduct
{
    public bool? HasVulnerability { get; set; }
    public bool? IsCurrent { get; set; }
    public Product? Product { get; set; }
    public required string RemediationLink { get; set; }
    public required string Severity { get; set; }
    public required string SigName { get; set; }
    public long? Signature { get; set; }
    public Vendor? Vendor { get; set; }
    public required string Version { get; set; }
    public VersionData? VersionData { get; set; }
    /// <summary>
    /// Vulnerabilities must be assigned on creation but may be an empty list.
    /// </summary>
    public required List<Vulnerability> Vulnerabilities { get; set; }
}

public sealed class Product
{
    public long? Id { get; set; }
    public required string Name { get; set; }
}

public sealed class Vendor
{
    public long? Id { get; set; }
    public required string Name { get; set; }
}

public sealed class VersionData
{
    public long? CountBehind { get; set; }
    public long? FeedId { get; set; }
    public required string Version { get; set; }
}

public sealed class Vulnerability
{
    public required string Description { get; set; }
    public VulnerabilityDetails? Details { get; set; }
    public required string Severity { get; set; }
    public int? SeverityIndex { get; set; }
    public long? StaticId { get; set; }
}

public sealed class VulnerabilityDetails
{
    /// <summary>
    /// Publish and modify times are kept as epoch strings; References must be set but may hold no
    /// entries.
    /// </summary>
    public required string Cpe { get; set; }
    public required string Cve { get; set; }
    public Cvss? Cvss { get; set; }
    public Cvss3? Cvss3 { get; set; }
    public required string Cwe { get; set; }
    public required string LastModifiedEpoch { get; set; }
    public required string PublishedEpoch { get; set; }
    public required IEnumerable<string> References { get; set; }
}

/// <summary>
/// Every CVSS field, Score and GeneratedOnEpoch included, is a string, so numeric sorting or
/// comparison needs parsing by the caller.
/// </summary>
public sealed class Cvss
{
    public required string AccessComplexity { get; set; }
    public required string AccessVector { get; set; }
    public required string Authentication { get; set; }
    public required string AvailabilityImpact { get; set; }
    public required string ConfidentialityImpact { get; set; }
    public required string GeneratedOnEpoch { get; set; }
    public required string IntegrityImpact { get; set; }
    public required string Score { get; set; }
    public required string Source { get; set; }
}
