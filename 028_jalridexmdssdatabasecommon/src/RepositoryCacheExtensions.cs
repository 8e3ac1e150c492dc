/*
 * Extension methods that build EF Core bulk-update expressions copying a cached entity's values
 * onto its database row, one for File and one for FileVersion. The repository receiver is never
 * used; it only attaches each method to IFileRepository or IFileVersionRepository, and the result
 * has exactly the type that repository's Update expects. The lambda captures the passed object by
 * reference, so its property values are read when the update is translated and run, not when this
 * method is called; changing the object in between changes what is written.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;

namespace jalridex.mdss.database.common;

/// <summary>
/// Update definitions that write a cached file back to its row: the processing columns that change
/// while a file is discovered, scanned and remediated, and (files) the object's stored details that
/// an object-information update changes. Keys, identity and tenant are not touched.
/// </summary>
public static class RepositoryCacheExtensions
{
    /// <summary>
    /// Every listed column is overwritten with the passed file's value, nulls and defaults
    /// included, so the file must be fully populated rather than partial. Any File column left out
    /// keeps its stored value, so a new processing or object-detail column has to be added here
    /// too, or cached changes to it are lost on write-back.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<File>, SetPropertyCalls<File>>> GetCacheUpdateDefinition(this IFileRepository _, File file) =>
        s => s
            .SetProperty(f => f.ScanWorkflowSnapshotId, file.ScanWorkflowSnapshotId)
            .SetProperty(f => f.MetaDefenderCoreUrl, file.MetaDefenderCoreUrl)
            .SetProperty(f => f.FileTypeCategory, file.FileTypeCategory)
            .SetProperty(f => f.Extension, file.Extension)
            .SetProperty(f => f.ScanResultId, file.ScanResultId)
            .SetProperty(f => f.ProgressUpload, file.ProgressUpload)
            .SetProperty(f => f.ProgressScan, file.ProgressScan)
            .SetProperty(f => f.ProcessingState, file.ProcessingState)
            .SetProperty(f => f.ExceptionDetails, file.ExceptionDetails)
            .SetProperty(f => f.DiscoveryStarted, file.DiscoveryStarted)
            .SetProperty(f => f.DiscoveryStartedDaySec, file.DiscoveryStartedDaySec)
            .SetProperty(f => f.StreamingStartedTime, file.StreamingStartedTime)
            .SetProperty(f => f.StreamingCompletedTime, file.StreamingCompletedTime)
            .SetProperty(f => f.StreamingTimeSpanMs, file.StreamingTimeSpanMs)
            .SetProperty(f => f.ScanCompletedTime, file.ScanCompletedTime)
            .SetProperty(f => f.ProcessingTimeSpanMs, file.ProcessingTimeSpanMs)
            .SetProperty(f => f.ProcessingFailedTime, file.ProcessingFailedTime)
            .SetProperty(f => f.ProcessingRetryCount, file.ProcessingRetryCount)
            .SetProperty(f => f.SkippedScan, file.SkippedScan)
            .SetProperty(f => f.HasAppliedRemediation, file.HasAppliedRemediation)
            .SetProperty(f => f.HasAppliedSanitization, file.HasAppliedSanitization)
            .SetProperty(f => f.HasFailedSanitization, file.HasFailedSanitization)
            .SetProperty(f => f.ObjectTriggeredActions, file.ObjectTriggeredActions)
            .SetProperty(f => f.Name, file.Name)
            .SetProperty(f => f.Path, file.Path)
            .SetProperty(f => f.PathForDisplay, file.PathForDisplay)
            .SetProperty(f => f.Hash, file.Hash)
            .SetProperty(f => f.Size, file.Size)
            .SetProperty(f => f.LastModified, file.LastModified)
            .SetProperty(f => f.ObjectStorageMetadata, file.ObjectStorageMetadata);

    /// <summary>
    /// Sets only processing columns: unlike the File version it writes no ScanCompletedTime,
    /// SkippedScan, remediation or sanitization flags, ObjectTriggeredActions, or name, path, hash,
    /// size, modification time and storage metadata, so those keep their stored values.
    /// </summary>
    public static Expression<Func<SetPropertyCalls<FileVersion>, SetPropertyCalls<FileVersion>>> GetCacheUpdateDefinition(this IFileVersionRepository _, FileVersion version) =>
        s => s
            .SetProperty(v => v.ScanWorkflowSnapshotId, version.ScanWorkflowSnapshotId)
            .SetProperty(v => v.MetaDefenderCoreUrl, version.MetaDefenderCoreUrl)
            .SetProperty(v => v.FileTypeCategory, version.FileTypeCategory)
            .SetProperty(v => v.Extension, version.Extension)
            .SetProperty(v => v.ScanResultId, version.ScanResultId)
            .SetProperty(v => v.ProgressUpload, version.ProgressUpload)
            .SetProperty(v => v.ProgressScan, version.ProgressScan)
            .SetProperty(v => v.ProcessingState, version.ProcessingState)
            .SetProperty(v => v.ExceptionDetails, version.ExceptionDetails)
            .SetProperty(v => v.DiscoveryStarted, version.DiscoveryStarted)
            .SetProperty(v => v.DiscoveryStartedDaySec, version.DiscoveryStartedDaySec)
            .SetProperty(v => v.StreamingStartedTime, version.StreamingStartedTime)
            .SetProperty(v => v.StreamingCompletedTime, version.StreamingCompletedTime)
            .SetProperty(v => v.StreamingTimeSpanMs, version.StreamingTimeSpanMs)
            .SetProperty(v => v.ProcessingTimeSpanMs, version.ProcessingTimeSpanMs)
            .SetProperty(v => v.ProcessingFailedTime, version.ProcessingFailedTime)
            .SetProperty(v => v.ProcessingRetryCount, version.ProcessingRetryCount);
}
