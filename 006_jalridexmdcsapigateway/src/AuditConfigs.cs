/*
 * Init-only settings snapshots for audit records, one class per group: new-file scanning, Deep
 * CDR, move/delete remediation and file tagging. Most members are nullable, so a snapshot can
 * leave a setting unset, while tagging reports its changes through ChangeStatus values.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class NewFilesScanAuditConfig
{
    public bool? IsEnabled { get; init; }
    public NewFilesHandlingType? NewFilesHandlingType { get; init; }
}

internal sealed class DeepCdrAuditConfig
{
    public bool? IsDeepCdrEnabled { get; init; }
    public DeepCdrOriginalFileHandlingType? NewDeepCdrOption { get; init; }
}

internal sealed class MoveDeleteAuditConfig
{
    public bool? IsSanitizedFilesRemediationEnabled { get; init; }
    /// <summary>
    /// Each remediated class of files has its own enable flag and target storage name; blocked
    /// files also carry a handling option.
    /// </summary>
    public string StorageWhereToMoveSanitizedFiles { get; init; }
    public bool? IsAllowedFilesRemediationEnabled { get; init; }
    public string StorageWhereToMoveAllowedFiles { get; init; }
    public bool? IsBlockedFilesRemediationEnabled { get; init; }
    public MoveDeleteRemediationHandlingType? NewMoveDeleteOptionForBlockedFiles { get; init; }
    public string StorageWhereToMoveBlockedFiles { get; init; }
    public bool? ShouldTreatFilesWithSensitiveDataAsBlocked { get; init; }
    public bool? ShouldTreatFilesWithVulnerabilitiesAsBlocked { get; init; }
    public bool? StrictBlockFileStrategy { get; init; }
    public bool? ConfigurableBlockFileStrategy { get; init; }
}

internal sealed class FileTaggingAuditConfig
{
    public ChangeStatus IsTaggingPostActionEnabled { get; init; }
    /// <summary>
    /// One entry per tag, each with its own change status, tag-list change and custom name.
    /// </summary>
    public IEnumerable<FileTagAudit> FileTags { get; init; }
}

internal sealed class FileTagAudit
{
    public FileTagType FileTagType { get; init; }
    public ChangeStatus ChangeStatus { get; init; }
    public string CustomName { get; init; }
    public ChangeStatus TagListChanged { get; init; }
}
