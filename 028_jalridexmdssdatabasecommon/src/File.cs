/*
 * Defines the File row, a file found during a scan, on top of the shared FileBase fields. It adds
 * its object identity, scan result, progress, processing state, timing, remediation flags and
 * audit and tenant fields. FileEntityTypeConfiguration maps it to the files table, keyed by Id
 * together with ScanCompletedTime.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.database.common;

[ExcludeFromCodeCoverage(Justification = "Repository related")]
public class File : FileBase, IAuditable, IMultiTenant
{
    public required string ObjectIdentityId { get; set; }
    public required string ObjectIdentityHash { get; set; }
    public string? ScanResultId { get; set; }
    /// <summary>
    /// Upload and scan progress are kept as short values.
    /// </summary>
    public required short ProgressUpload { get; set; }
    public required short ProgressScan { get; set; }
    public required ProcessingState ProcessingState { get; set; }
    public string? ExceptionDetails { get; set; }
    public required DateTime Created { get; set; }
    public required DateTime DiscoveryStarted { get; set; }
    /// <summary>
    /// DiscoveryStarted is also stored as a long, in its own column.
    /// </summary>
    public required long DiscoveryStartedDaySec { get; set; }
    public DateTime? StreamingStartedTime { get; set; }
    public DateTime? StreamingCompletedTime { get; set; }
    public long? StreamingTimeSpanMs { get; set; }
    /// <summary>
    /// ScanCompletedTime is part of the primary key, so changing it on a tracked row changes the
    /// row's identity.
    /// </summary>
    public required DateTime ScanCompletedTime { get; set; }
    public long? ProcessingTimeSpanMs { get; set; }
    public DateTime? ProcessingFailedTime { get; set; }
    public short? ProcessingRetryCount { get; set; }
    public bool SkippedScan { get; set; }
    public bool HasAppliedRemediation { get; set; }
    public bool HasAppliedSanitization { get; set; }
    public bool HasFailedSanitization { get; set; }

    /// <summary>
    /// These are nullable here, but the mapping marks them required, so they must be set before
    /// saving.
    /// </summary>
    public DateTime? CreatedAt { get; set; }
    public DateTime? LastUpdated { get; set; }
    /// <summary>
    /// With init only, the tenant is fixed once the object is created.
    /// </summary>
    public string? TenantId { get; init; }

    /// <summary>
    /// These actions live in a jsonb column of the row itself, not in a separate table.
    /// </summary>
    public ICollection<ObjectTriggeredAction> ObjectTriggeredActions { get; set; } = [];
    /// <summary>
    /// Remediation actions are removed along with their file by cascade delete.
    /// </summary>
    public ICollection<ObjectRemediationAction> ObjectRemediationActions { get; init; } = [];
    /// <summary>
    /// Versions point at a file through FileId plus FileScanCompletedTime. Deleting a file does not
    /// remove them.
    /// </summary>
    public ICollection<FileVersion> Versions { get; init; } = [];

    public CoreScanResult? ScanResult { get; set; }
    public ObjectIdentity? ObjectIdentity { get; set; }
}
