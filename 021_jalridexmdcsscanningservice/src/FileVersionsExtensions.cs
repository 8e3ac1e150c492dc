/*
 * Maps file-version records both ways between the database entity FileVersion and the transport
 * object FileVersionDto. ToFileVersionDb flattens the DTO's nested Progress and
 * FileProcessingDetails into flat columns. ToFileVersion rebuilds those nested objects, attaches
 * the linked scan-result row and parses that row's stored JSON into a scan result.
 * ToFileVersionNullable wraps ToFileVersion for lookups that may find nothing. The private
 * FileProcessingDetails helper turns the nullable timing columns back into filled-in values.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdcs.scanning.service;

internal static class FileVersionsExtensions
{
    /// <summary>
    /// The DTO must carry non-null FileProcessingDetails and Progress, because the "!" only
    /// silences the compiler and a null in either throws NullReferenceException when the
    /// initializer reads it.
    /// </summary>
    public static FileVersion ToFileVersionDb(this FileVersionDto versionDto)
    {
        // FileScanCompletedTime and ScanCompletedTime both receive the same ScanCompletedTime
        // value. FileTypeCategory is converted by an explicit cast, and null stays null. A null
        // ExceptionDetails is stored as an empty string rather than null.
        return new()
        {
            Id = versionDto.Id,
            Url = versionDto.Url,
            FileId = versionDto.FileId,
            FileScanCompletedTime = versionDto.FileProcessingDetails!.ScanCompletedTime,
            ObjectIdentityId = versionDto.ObjectIdentityId,
            ObjectIdentityHash = versionDto.ObjectIdentityHash,
            ScanId = versionDto.ScanId,
            StorageId = versionDto.StorageId,
            ScanWorkflowSnapshotId = versionDto.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = versionDto.MetaDefenderCoreUrl,
            Extension = versionDto.Extension,
            FileTypeCategory = versionDto.FileTypeCategory == null ? null : (FileTypeCategory?)versionDto.FileTypeCategory,
            Name = versionDto.Name,
            Path = versionDto.Path,
            Hash = versionDto.Hash,
            ObjectStorageMetadata = versionDto.ObjectStorageMetadata,
            Size = versionDto.Size,
            LastModified = versionDto.LastModified,
            StorageLocation = versionDto.StorageLocation,
            PathForDisplay = versionDto.PathForDisplay,
            ProgressUpload = versionDto.Progress!.Upload,
            ProgressScan = versionDto.Progress.Scan,
            ProcessingState = versionDto.ProcessingState,
            ExceptionDetails = versionDto.ExceptionDetails ?? string.Empty,
            Created = versionDto.Created,
            DiscoveryStarted = versionDto.DiscoveryStarted,
            DiscoveryStartedDaySec = versionDto.DiscoveryStartedDaySec,
            StreamingStartedTime = versionDto.FileProcessingDetails.StreamingStartedTime,
            StreamingCompletedTime = versionDto.FileProcessingDetails.StreamingCompletedTime,
            StreamingTimeSpanMs = versionDto.FileProcessingDetails.StreamingTimeSpanMs,
            ScanCompletedTime = versionDto.FileProcessingDetails.ScanCompletedTime,
            ProcessingTimeSpanMs = versionDto.FileProcessingDetails.ProcessingTimeSpanMs,
            ProcessingFailedTime = versionDto.FileProcessingDetails.ProcessingFailedTime,
            ProcessingRetryCount = versionDto.FileProcessingDetails.ProcessingRetryCount,
            ScanResultId = versionDto.ScanResultId,
            TenantId = versionDto.TenantId,
            LastUpdated = versionDto.LastUpdated
        };
    }

    /// <summary>
    /// A null entity gives null; any other entity goes through the full ToFileVersion mapping.
    /// </summary>
    public static FileVersionDto? ToFileVersionNullable(this FileVersion? versionDb)
    {
        return versionDb != null ? versionDb.ToFileVersion() : null;
    }
    public static FileVersionDto ToFileVersion(this FileVersion versionDb)
    {
        // The stored core result JSON is first parsed as CoreScanResultRest; whether that parse
        // yields a DataId decides, at the end of the initializer, which of two shapes the JSON is
        // read as.
        var scanFileVersion = JsonParser<CoreScanResultRest>.Deserialize(versionDb.ScanResult?.CoreScanResult);
        // ObjectRemediationActions and ObjectTriggeredActions are always empty here.
        // CoreScanResultDto is null when the entity has no ScanResult. The nullable counts and
        // DlpVerdict keep null, while ScanAllResultI is cast directly. For ScanResult, a Rest
        // parse with a DataId, for example "abc", is converted through ToCoreScanResult. A parse
        // without a DataId, or no ScanResult at all, deserializes the same JSON again as
        // CoreScanResultDto.
        return new FileVersionDto()
        {
            Id = versionDb.Id,
            Url = versionDb.Url,
            FileId = versionDb.FileId,
            ObjectIdentityId = versionDb.ObjectIdentityId,
            ObjectIdentityHash = versionDb.ObjectIdentityHash,
            ScanId = versionDb.ScanId,
            StorageId = versionDb.StorageId,
            ScanWorkflowSnapshotId = versionDb.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = versionDb.MetaDefenderCoreUrl,
            Name = versionDb.Name,
            Path = versionDb.Path,
            Hash = versionDb.Hash,
            Extension = versionDb.Extension,
            FileTypeCategory = versionDb.FileTypeCategory == null ? null : (FileTypeCategoryDto?)versionDb.FileTypeCategory,
            ObjectStorageMetadata = versionDb.ObjectStorageMetadata,
            Size = versionDb.Size,
            LastModified = versionDb.LastModified,
            StorageLocation = versionDb.StorageLocation,
            PathForDisplay = versionDb.PathForDisplay,
            ScanResultId = versionDb.ScanResultId,
            Progress = new Progress()
            {
                Upload = versionDb.ProgressUpload,
                Scan = versionDb.ProgressScan
            },
            ProcessingState = versionDb.ProcessingState,
            ExceptionDetails = versionDb.ExceptionDetails ?? string.Empty,
            Created = versionDb.Created,
            DiscoveryStarted = versionDb.DiscoveryStarted,
            DiscoveryStartedDaySec = versionDb.DiscoveryStartedDaySec,
            FileProcessingDetails = FileProcessingDetails(versionDb),
            ObjectRemediationActions = [],
            ObjectTriggeredActions = [],
            TenantId = versionDb.TenantId,
            LastUpdated = versionDb.LastUpdated,
            CoreScanResultDto = versionDb.ScanResult == null
                    ? null
                    : new CoreScanResultFileDto
                    {
                        Id = versionDb.ScanResult.Id,
                        CoreScanResult = versionDb.ScanResult.CoreScanResult,
                        CoreEnginesHash = versionDb.ScanResult.CoreEnginesHash,
                        ResultI = versionDb.ScanResult.ResultI,
                        ScanAllResultI = (int)versionDb.ScanResult.ScanAllResultI,
                        TotalDetections = versionDb.ScanResult.TotalDetections == null ? null : (int)versionDb.ScanResult.TotalDetections,
                        Vulnerabilities = versionDb.ScanResult.Vulnerabilities == null ? null : (int)versionDb.ScanResult.Vulnerabilities,
                        DlpVerdict = versionDb.ScanResult.DlpVerdict == null ? null : (long)versionDb.ScanResult.DlpVerdict,
                        HasVulnerability = versionDb.ScanResult.HasVulnerability,
                        TenantId = versionDb.ScanResult.TenantId,
                        ObjectIdentityId = versionDb.ScanResult.ObjectIdentityId
                    },
            ScanResult = scanFileVersion?.DataId == null ? JsonParser<CoreScanResultDto>.Deserialize(versionDb.ScanResult?.CoreScanResult) : scanFileVersion.ToCoreScanResult()
        };
    }

    /// <summary>
    /// Null streaming times, StreamingTimeSpanMs, ProcessingTimeSpanMs and ProcessingRetryCount
    /// become the default of their type. ToFileVersionDb copies these fields straight back, so a
    /// round trip stores those defaults where null was before. ScanCompletedTime and
    /// ProcessingFailedTime are copied unchanged.
    /// </summary>
    private static FileProcessingDetails FileProcessingDetails(FileVersion versionDb)
    {
        return new FileProcessingDetails()
        {
            StreamingStartedTime = versionDb.StreamingStartedTime ?? default,
            StreamingCompletedTime = versionDb.StreamingCompletedTime ?? default,
            StreamingTimeSpanMs = versionDb.StreamingTimeSpanMs ?? default,
            ScanCompletedTime = versionDb.ScanCompletedTime,
            ProcessingTimeSpanMs = versionDb.ProcessingTimeSpanMs ?? default,
            ProcessingFailedTime = versionDb.ProcessingFailedTime,
            ProcessingRetryCount = versionDb.ProcessingRetryCount ?? default
        };
    }
}
