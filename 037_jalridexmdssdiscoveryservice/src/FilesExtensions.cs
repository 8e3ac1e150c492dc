/*
 * Converts between the database File entity and its FileDto transfer object. ToFileDto copies each
 * column and groups upload and scan progress into Progress and the timing columns into
 * FileProcessingDetails. It maps remediation actions, triggered actions and the scan-result row
 * into their DTOs, and turns the stored verdict JSON into the DTO's ScanResult. ToFileDb reverses
 * this for the file row only: it reads the timings back out of FileProcessingDetails and leaves
 * both action lists empty. A File mapped to a DTO and back therefore keeps its own columns and
 * ScanResultId but loses its loaded actions and scan result.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;
using ObjectTriggeredAction = jalridex.mdss.database.common.ObjectTriggeredAction;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Maps between stored file records and their transfer objects (same mapping as the scanning and
/// remediation services use).
/// </summary>
internal static class FilesExtensions
{
    /// <summary>
    /// Null in gives null out with no parsing. Otherwise this is ToFileDto with no pre-parsed
    /// verdict, so any stored JSON is parsed during the mapping.
    /// </summary>
    public static FileDto? ToFileNullable(this File? file) => file?.ToFileDto();

    /// <summary>
    /// The stored verdict is parsed as the REST shape unless the caller already holds it parsed.
    /// </summary>
    public static FileDto ToFileDto(this File file, CoreScanResultRest? coreScanResultRest = null)
    {
        // This is the raw verdict JSON from the joined scan-result row. It is null both when the
        // file has no ScanResult and when that row stores none. It feeds both the REST parse below
        // and the fallback parse at the end of the mapping.
        var storedResult = file.ScanResult?.CoreScanResult;
        // ??= keeps a verdict the caller passed in, even if the stored JSON differs, so that
        // argument decides what ScanResult becomes. With neither an argument nor stored JSON the
        // value stays null, and ScanResult ends up null too.
        coreScanResultRest ??= storedResult is null ? null : JsonParser<CoreScanResultRest>.Deserialize(storedResult);
        // Nullable streaming times, spans and retry count become their defaults, so a missing
        // value reads as the zero time or 0. ScanCompletedTime and ProcessingFailedTime keep their
        // nulls. Null action collections become empty lists, and a null ExceptionDetails becomes
        // an empty string. ScanResult takes the REST parse through ToCoreScanResult when that
        // parse has a DataId. Otherwise it falls back to reading the same stored JSON as
        // CoreScanResultDto, and it is null when nothing is stored. For example, a stored verdict
        // whose REST parse has no DataId is read a second time in the DTO shape.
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
            ObjectStorageMetadata = file.ObjectStorageMetadata,
            Size = file.Size,
            Extension = file.Extension,
            FileTypeCategory = (FileTypeCategoryDto?)file.FileTypeCategory,
            SkippedScan = file.SkippedScan,
            LastModified = file.LastModified,
            StorageLocation = file.StorageLocation,
            PathForDisplay = file.PathForDisplay,
            ScanResultId = file.ScanResultId,
            Progress = new Progress { Upload = file.ProgressUpload, Scan = file.ProgressScan },
            ProcessingState = file.ProcessingState,
            ExceptionDetails = file.ExceptionDetails ?? string.Empty,
            Created = file.Created,
            DiscoveryStarted = file.DiscoveryStarted,
            DiscoveryStartedDaySec = file.DiscoveryStartedDaySec,
            FileProcessingDetails = new FileProcessingDetails
            {
                StreamingStartedTime = file.StreamingStartedTime.GetValueOrDefault(),
                StreamingCompletedTime = file.StreamingCompletedTime.GetValueOrDefault(),
                StreamingTimeSpanMs = file.StreamingTimeSpanMs.GetValueOrDefault(),
                ScanCompletedTime = file.ScanCompletedTime,
                ProcessingTimeSpanMs = file.ProcessingTimeSpanMs.GetValueOrDefault(),
                ProcessingFailedTime = file.ProcessingFailedTime,
                ProcessingRetryCount = file.ProcessingRetryCount.GetValueOrDefault()
            },
            HasAppliedRemediation = file.HasAppliedRemediation,
            HasAppliedSanitization = file.HasAppliedSanitization,
            HasFailedSanitization = file.HasFailedSanitization,
            ObjectRemediationActions = (file.ObjectRemediationActions ?? []).Select(a => new ObjectRemediationActionDto
            {
                ObjectActionState = a.ObjectActionState,
                ObjectActionType = a.ObjectActionType,
                CdrObjectState = (jalridex.mdss.core.infrastructure.CdrObjectState?)a.CdrObjectState,
                Id = a.Id,
                TenantId = a.TenantId,
                FileId = a.FileId,
                FileScanCompletedTime = a.FileScanCompletedTime,
                RemediationId = a.RemediationId,
                LastUpdated = a.LastUpdated,
                Exceptions = a.Exceptions?.ToList() ?? [],
            }).ToList(),
            ObjectTriggeredActions = (file.ObjectTriggeredActions ?? []).Select(a => new jalridex.mdss.core.infrastructure.ObjectTriggeredAction
            {
                ActionStatus = a.ActionStatus,
                TriggeredActionType = a.TriggeredActionType,
            }).ToList(),
            TenantId = file.TenantId,
            LastUpdated = file.LastUpdated,
            CoreScanResultDto = file.ScanResult is null ? null : new CoreScanResultFileDto
            {
                Id = file.ScanResult.Id,
                CoreScanResult = file.ScanResult.CoreScanResult,
                CoreEnginesHash = file.ScanResult.CoreEnginesHash,
                ResultI = file.ScanResult.ResultI,
                ScanAllResultI = (int)file.ScanResult.ScanAllResultI,
                TotalDetections = file.ScanResult.TotalDetections,
                Vulnerabilities = file.ScanResult.Vulnerabilities,
                DlpVerdict = file.ScanResult.DlpVerdict,
                HasVulnerability = file.ScanResult.HasVulnerability,
                TenantId = file.ScanResult.TenantId,
                ObjectIdentityId = file.ScanResult.ObjectIdentityId,
            },
            ScanResult = coreScanResultRest?.DataId is null
                ? storedResult is null ? null : JsonParser<CoreScanResultDto>.Deserialize(storedResult)
                : coreScanResultRest.ToCoreScanResult(),
        };
    }

    /// <summary>
    /// Only the file's own columns; nested scan result and actions stay with their own tables.
    /// </summary>
    public static File ToFileDb(this FileDto file) => new()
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
        FileTypeCategory = (FileTypeCategory?)file.FileTypeCategory,
        SkippedScan = file.SkippedScan,
        ObjectStorageMetadata = file.ObjectStorageMetadata,
        Size = file.Size,
        LastModified = file.LastModified,
        StorageLocation = file.StorageLocation,
        PathForDisplay = file.PathForDisplay,
        ProgressUpload = file.Progress.Upload,
        ProgressScan = file.Progress.Scan,
        ProcessingState = file.ProcessingState,
        ExceptionDetails = file.ExceptionDetails ?? string.Empty,
        Created = file.Created,
        DiscoveryStarted = file.DiscoveryStarted,
        DiscoveryStartedDaySec = file.DiscoveryStartedDaySec,
        StreamingStartedTime = file.FileProcessingDetails.StreamingStartedTime,
        StreamingCompletedTime = file.FileProcessingDetails.StreamingCompletedTime,
        StreamingTimeSpanMs = file.FileProcessingDetails.StreamingTimeSpanMs,
        ScanCompletedTime = file.FileProcessingDetails.ScanCompletedTime,
        ProcessingTimeSpanMs = file.FileProcessingDetails.ProcessingTimeSpanMs,
        ProcessingFailedTime = file.FileProcessingDetails.ProcessingFailedTime,
        ProcessingRetryCount = file.FileProcessingDetails.ProcessingRetryCount,
        HasAppliedRemediation = file.HasAppliedRemediation,
        HasAppliedSanitization = file.HasAppliedSanitization,
        HasFailedSanitization = file.HasFailedSanitization,
        ObjectRemediationActions = [],
        ObjectTriggeredActions = [],
        ScanResultId = file.ScanResultId,
        TenantId = file.TenantId,
        LastUpdated = file.LastUpdated,
    };
}
