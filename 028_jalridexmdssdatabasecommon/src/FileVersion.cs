/*
 * Records one stored version of a file, with its own URL and copies of the file's identity,
 * progress, state and timing fields. FileId and FileScanCompletedTime link it to the owning File's
 * two-part key.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class FileVersion : FileBase, IAuditable
{
    public required string Url { get; set; }
    /// <summary>
    /// FileId and FileScanCompletedTime together form the foreign key, and both must match an
    /// existing File row.
    /// </summary>
    public required string FileId { get; set; }
    public required DateTime FileScanCompletedTime { get; set; }
    public string? ScanResultId { get; set; }
    public required string ObjectIdentityId { get; set; }
    public required string ObjectIdentityHash { get; set; }
    public required short ProgressScan { get; set; }
    public required short ProgressUpload { get; set; }
    public required ProcessingState ProcessingState { get; set; }
    public string? ExceptionDetails { get; set; }
    public required DateTime Created { get; set; }
    public required DateTime DiscoveryStarted { get; set; }
    public required long DiscoveryStartedDaySec { get; set; }
    public long? StreamingTimeSpanMs { get; set; }
    /// <summary>
    /// ScanCompletedTime belongs to this version and can differ from FileScanCompletedTime, which
    /// copies the parent file's key value.
    /// </summary>
    public required DateTime ScanCompletedTime { get; set; }
    public long? ProcessingTimeSpanMs { get; set; }
    public DateTime? StreamingStartedTime { get; set; }
    public DateTime? StreamingCompletedTime { get; set; }
    public DateTime? ProcessingFailedTime { get; set; }
    public short? ProcessingRetryCount { get; set; }

    public DateTime? LastUpdated { get; set; }
    public DateTime? CreatedAt { get; set; }
    /// <summary>
    /// FileVersion implements only IAuditable, and TenantId here is settable rather than init-only
    /// as in File.
    /// </summary>
    public string? TenantId { get; set; }

    public ObjectIdentity? ObjectIdentity { get; set; }
    public CoreScanResult? ScanResult { get; set; }
    /// <summary>
    /// This is the inverse side of File.Versions, filled by Entity Framework when loaded.
    /// </summary>
    public File? File { get; set; }
}
