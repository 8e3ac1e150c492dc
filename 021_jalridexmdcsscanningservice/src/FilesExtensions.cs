/*
 * Converts file records between FileDto, the form held in the cache, and the database File entity,
 * in both directions. ToFileDb flattens Progress and FileProcessingDetails into single columns and
 * copies remediation and triggered-action lists into new database objects. ToFile rebuilds those
 * nested objects, copies the loaded scan-result entity, and turns its stored JSON into a scan
 * result. File-type categories and CDR states are cast between two enum types, so their underlying
 * numeric values must line up. FileCachedProvider relies on ToFileNullable when it loads records
 * and on ToFileDb when it flushes them.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;

namespace jalridex.mdcs.scanning.service;

internal static class FilesExtensions
{
    /// <summary>
    /// Progress, FileProcessingDetails and both action lists are read without null checks, so they
    /// must be set on the FileDto. A null ExceptionDetails becomes an empty string.
    /// CoreScanResultDto and ScanResult are not copied at all; only ScanResultId links the database
    /// row to its result.
    /// </summary>
    public static File ToFileDb(this FileDto file) =>
        new()
        {
            Id                       = file.Id,
            ObjectIdentityId         = file.ObjectIdentityId,
            ObjectIdentityHash       = file.ObjectIdentityHash,
            ScanId                   = file.ScanId,
            StorageId                = file.StorageId,
            ScanWorkflowSnapshotId   = file.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl      = file.MetaDefenderCoreUrl,
            FileTypeCategory         = file.FileTypeCategory is {} type ? (FileTypeCategory)type : null,
            Extension                = file.Extension,
            SkippedScan              = file.SkippedScan,
            Name                     = file.Name,
            Path                     = file.Path,
            Hash                     = file.Hash,
            ObjectStorageMetadata    = file.ObjectStorageMetadata,
            Size                     = file.Size,
            LastModified             = file.LastModified,
            StorageLocation          = file.StorageLocation,
            PathForDisplay           = file.PathForDisplay,
            ProgressUpload           = file.Progress.Upload,
            ProgressScan             = file.Progress.Scan,
            ProcessingState          = file.ProcessingState,
            ExceptionDetails         = file.ExceptionDetails ?? string.Empty,
            Created                  = file.Created,
            DiscoveryStarted         = file.DiscoveryStarted,
            DiscoveryStartedDaySec   = file.DiscoveryStartedDaySec,
            StreamingStartedTime     = file.FileProcessingDetails.StreamingStartedTime,
            StreamingCompletedTime   = file.FileProcessingDetails.StreamingCompletedTime,
            StreamingTimeSpanMs      = file.FileProcessingDetails.StreamingTimeSpanMs,
            ScanCompletedTime        = file.FileProcessingDetails.ScanCompletedTime,
            ProcessingTimeSpanMs     = file.FileProcessingDetails.ProcessingTimeSpanMs,
            ProcessingFailedTime     = file.FileProcessingDetails.ProcessingFailedTime,
            ProcessingRetryCount     = file.FileProcessingDetails.ProcessingRetryCount,
            HasAppliedRemediation    = file.HasAppliedRemediation,
            HasAppliedSanitization   = file.HasAppliedSanitization,
            HasFailedSanitization    = file.HasFailedSanitization,
            ObjectRemediationActions = new List<ObjectRemediationAction>(file.ObjectRemediationActions.Select(BuildObjectRemediationActionSql)),
            ObjectTriggeredActions   = new List<jalridex.mdss.database.common.ObjectTriggeredAction>(file.ObjectTriggeredActions.Select(a => new jalridex.mdss.database.common.ObjectTriggeredAction
            {
                ActionStatus         = a.ActionStatus,
                TriggeredActionType  = a.TriggeredActionType
            })),
            ScanResultId             = file.ScanResultId,
            TenantId                 = file.TenantId,
            LastUpdated              = file.LastUpdated,
        };

    /// <summary>
    /// A null LastUpdated becomes the type's default value. Exceptions is read without a null check
    /// here, while the reverse mapping turns a null list into an empty one.
    /// </summary>
    private static ObjectRemediationAction BuildObjectRemediationActionSql(ObjectRemediationActionDto a) =>
        new()
        {
            ObjectActionState   = a.ObjectActionState,
            ObjectActionType    = a.ObjectActionType,
            CdrObjectState = a.CdrObjectState is {} state ? (jalridex.mdss.core.infrastructure.CdrObjectState)state : null,
            Id                  = a.Id,
            TenantId            = a.TenantId,
            FileId              = a.FileId,
            FileScanCompletedTime = a.FileScanCompletedTime,
            // RemediationId not needed for now
            LastUpdated         = a.LastUpdated ?? default!,
            Exceptions          = a.Exceptions.ToList()
        };

    /// <summary>
    /// Null in gives null out; any other value goes through ToFile.
    /// </summary>
    public static FileDto? ToFileNullable(this File? file)
    {
        return file is not null ? file.ToFile() : null;
    }

    /// <summary>
    /// Builds a FileDto from a database row. Nullable processing columns become default values, and
    /// the scan result is built only when the row carries a loaded ScanResult.
    /// </summary>
    public static FileDto ToFile(this File file)
    {
        // The stored JSON is first parsed as CoreScanResultRest and used only to choose how
        // ScanResult is built. No stored JSON gives a null ScanResult. If the parsed snapshot is
        // null or has no DataId, the same JSON is parsed again directly as CoreScanResultDto.
        // Otherwise the snapshot is converted with ToCoreScanResult.
        var scanResultSnapshot = file.ScanResult?.CoreScanResult is { } coreScanResult ? JsonParser<CoreScanResultRest>.Deserialize(coreScanResult) : null;
        // CoreScanResultDto is a field-by-field copy of the loaded ScanResult entity, raw JSON
        // included, and is null when the row has none.
        return new FileDto
        {
            Id = file.Id,
            ObjectIdentityId = file.ObjectIdentityId,
            ObjectIdentityHash = file.ObjectIdentityHash,
            ScanId = file.ScanId,
            StorageId = file.StorageId,
            ScanWorkflowSnapshotId = file.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = file.MetaDefenderCoreUrl,
            Name = file.Name,
            Path = file.Path,
            Hash = file.Hash,
            Extension = file.Extension,
            SkippedScan = file.SkippedScan,
            FileTypeCategory = file.FileTypeCategory is { } type ? (FileTypeCategoryDto)type : null,
            ObjectStorageMetadata = file.ObjectStorageMetadata,
            Size = file.Size,
            LastModified = file.LastModified,
            StorageLocation = file.StorageLocation,
            PathForDisplay = file.PathForDisplay,
            ScanResultId = file.ScanResultId,
            Progress = new Progress
            {
                Upload = file.ProgressUpload,
                Scan = file.ProgressScan
            },
            ProcessingState = file.ProcessingState,
            ExceptionDetails = file.ExceptionDetails ?? string.Empty,
            Created = file.Created,
            DiscoveryStarted = file.DiscoveryStarted,
            DiscoveryStartedDaySec = file.DiscoveryStartedDaySec,
            FileProcessingDetails = FileProcessingDetails(file),
            HasAppliedRemediation = file.HasAppliedRemediation,
            HasAppliedSanitization = file.HasAppliedSanitization,
            HasFailedSanitization = file.HasFailedSanitization,
            ObjectRemediationActions = file.ObjectRemediationActions.Select(ToObjectRemediationAction).ToList(),
            ObjectTriggeredActions = file.ObjectTriggeredActions.Select(a => new jalridex.mdss.core.infrastructure.ObjectTriggeredAction
            {
                ActionStatus = a.ActionStatus,
                TriggeredActionType = a.TriggeredActionType
            }).ToList(),
            TenantId = file.TenantId,
            LastUpdated = file.LastUpdated,
            CoreScanResultDto = file.ScanResult == null
                ? null
                : new CoreScanResultFileDto
                {
                    Id = file.ScanResult.Id,
                    CoreScanResult = file.ScanResult.CoreScanResult,
                    CoreEnginesHash = file.ScanResult.CoreEnginesHash,
                    ResultI = file.ScanResult.ResultI,
                    ScanAllResultI = file.ScanResult.ScanAllResultI,
                    TotalDetections = file.ScanResult.TotalDetections,
                    Vulnerabilities = file.ScanResult.Vulnerabilities,
                    DlpVerdict = file.ScanResult.DlpVerdict,
                    HasVulnerability = file.ScanResult.HasVulnerability,
                    TenantId = file.ScanResult.TenantId,
                    ObjectIdentityId = file.ScanResult.ObjectIdentityId,
                },
            ScanResult = file.ScanResult?.CoreScanResult is not { } storedResult ? null : scanResultSnapshot?.DataId == null ? JsonParser<CoreScanResultDto>.Deserialize(storedResult) : scanResultSnapshot.ToCoreScanResult()
        };
    }

    /// <summary>
    /// Unlike the reverse mapping, this one copies RemediationId and turns a null Exceptions list
    /// into an empty list.
    /// </summary>
    private static ObjectRemediationActionDto ToObjectRemediationAction(ObjectRemediationAction a) =>
        new()
        {
            ObjectActionState = a.ObjectActionState,
            ObjectActionType = a.ObjectActionType,
            CdrObjectState = a.CdrObjectState is {} state ? (jalridex.mdss.core.infrastructure.CdrObjectState)state : null,
            Id = a.Id,
            TenantId = a.TenantId,
            FileId = a.FileId,
            FileScanCompletedTime = a.FileScanCompletedTime,
            RemediationId = a.RemediationId,
            LastUpdated = a.LastUpdated ?? default!,
            Exceptions = a.Exceptions?.ToList() ?? new List<string>()
        };

    /// <summary>
    /// Null streaming, timing and retry columns become their type's default values, while
    /// ScanCompletedTime and ProcessingFailedTime keep their nulls. After a ToFile then ToFileDb
    /// round trip, those former nulls are written back as default values.
    /// </summary>
    private static FileProcessingDetails FileProcessingDetails(File file)
    {
        return new FileProcessingDetails
        {
            StreamingStartedTime = file.StreamingStartedTime ?? default,
            StreamingCompletedTime = file.StreamingCompletedTime ?? default,
            StreamingTimeSpanMs = file.StreamingTimeSpanMs ?? default,
            ScanCompletedTime = file.ScanCompletedTime,
            ProcessingTimeSpanMs = file.ProcessingTimeSpanMs ?? default,
            ProcessingFailedTime = file.ProcessingFailedTime,
            ProcessingRetryCount = file.ProcessingRetryCount ?? default,
        };
    }
}
