/*
 * Converts file-version records between the database entity and the transfer object in both
 * directions. The optional and nullable variants of the entity-to-DTO conversion share one mapping
 * routine. That routine parses the stored core scan result JSON once and uses it for two things:
 * deciding the shape of the DTO's scan result, and filling a nested scan-result DTO. The reverse
 * conversion flattens the DTO's nested progress and processing-details objects back into the
 * entity's columns.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.discovery.service;

internal static class FileVersionsExtensions
{
    /// <summary>
    /// Returns null for a null entity instead of letting ToFileVersionDto dereference it, so
    /// callers can map an optional lookup result directly.
    /// </summary>
    public static FileVersionDto? ToFileVersionNullable(this FileVersion version)
    {
        return version is not null ? version.ToFileVersionDto() : null;
    }

    /// <summary>
    /// The timing columns are gathered into one nested object by FileProcessingDetails. Both enum
    /// conversions are plain numeric casts, so they rely on the entity and DTO enums sharing
    /// underlying values.
    /// </summary>
    public static FileVersionDto ToFileVersionDto(this FileVersion version)
    {
        // The raw JSON is parsed as the REST result shape first. Its DataId picks the ScanResult
        // branch below: when DataId is present the REST object is converted, and otherwise the
        // same JSON is parsed a second time as CoreScanResultDto.
        var coreScanResultRest = JsonParser<CoreScanResultRest>.Deserialize(version.ScanResult?.CoreScanResult);
        // A null ExceptionDetails becomes an empty string. Both action lists always start empty.
        // ScanAllResultI is cast to int. The nested CoreScanResultDto is built only when the
        // entity has a loaded ScanResult and copies that row's columns verbatim, including the raw
        // JSON.
        return new FileVersionDto
        {
            Id = version.Id,
            Url = version.Url,
            FileId = version.FileId,
            ObjectIdentityId = version.ObjectIdentityId,
            ObjectIdentityHash = version.ObjectIdentityHash,
            ScanId = version.ScanId,
            StorageId = version.StorageId,
            ScanWorkflowSnapshotId = version.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = version.MetaDefenderCoreUrl,
            Name = version.Name,
            Path = version.Path,
            Hash = version.Hash,
            Extension = version.Extension,
            FileTypeCategory = (FileTypeCategoryDto?)version.FileTypeCategory,
            ObjectStorageMetadata = version.ObjectStorageMetadata,
            Size = version.Size,
            LastModified = version.LastModified,
            StorageLocation = version.StorageLocation,
            PathForDisplay = version.PathForDisplay,
            Progress = new Progress { Upload = version.ProgressUpload, Scan = version.ProgressScan },
            ProcessingState = version.ProcessingState,
            ExceptionDetails = version.ExceptionDetails ?? string.Empty,
            Created = version.Created,
            DiscoveryStarted = version.DiscoveryStarted,
            DiscoveryStartedDaySec = version.DiscoveryStartedDaySec,
            FileProcessingDetails = FileProcessingDetails(version),
            ObjectRemediationActions = [],
            ObjectTriggeredActions = [],
            ScanResultId = version.ScanResultId,
            CoreScanResultDto = version.ScanResult is not null
                ? new CoreScanResultFileDto
                {
                    Id = version.ScanResult.Id,
                    CoreScanResult = version.ScanResult.CoreScanResult,
                    CoreEnginesHash = version.ScanResult.CoreEnginesHash,
                    ResultI = version.ScanResult.ResultI,
                    ScanAllResultI = (int)version.ScanResult.ScanAllResultI,
                    TotalDetections = version.ScanResult.TotalDetections,
                    Vulnerabilities = version.ScanResult.Vulnerabilities,
                    DlpVerdict = version.ScanResult.DlpVerdict,
                    HasVulnerability = version.ScanResult.HasVulnerability,
                    TenantId = version.ScanResult.TenantId,
                    ObjectIdentityId = version.ScanResult.ObjectIdentityId
                }
                : null,
            TenantId = version.TenantId,
            ScanResult = coreScanResultRest?.DataId is null
                ? JsonParser<CoreScanResultDto>.Deserialize(version.ScanResult?.CoreScanResult)
                : coreScanResultRest.ToCoreScanResult(),
            LastUpdated = version.LastUpdated,
        };
    }

    /// <summary>
    /// Missing streaming start and end times become DateTime.MinValue, and missing durations and
    /// retry count become 0. ScanCompletedTime and ProcessingFailedTime stay nullable. For example,
    /// a record that never streamed yields StreamingTimeSpanMs 0, not null.
    /// </summary>
    private static FileProcessingDetails FileProcessingDetails(FileVersion version)
    {
        return new FileProcessingDetails
        {
            StreamingStartedTime = version.StreamingStartedTime ?? DateTime.MinValue,
            StreamingCompletedTime = version.StreamingCompletedTime ?? DateTime.MinValue,
            StreamingTimeSpanMs = version.StreamingTimeSpanMs ?? 0,
            ScanCompletedTime = version.ScanCompletedTime,
            ProcessingTimeSpanMs = version.ProcessingTimeSpanMs ?? 0,
            ProcessingFailedTime = version.ProcessingFailedTime,
            ProcessingRetryCount = version.ProcessingRetryCount ?? 0
        };
    }

    /// <summary>
    /// Reads Progress and FileProcessingDetails without null checks, so both must be set on the
    /// DTO. The scan result objects and action lists are not written back; only ScanResultId links
    /// the scan result.
    /// </summary>
    public static FileVersion ToFileVersionDb(this FileVersionDto version)
    {
        // FileScanCompletedTime and ScanCompletedTime both come from the same ScanCompletedTime
        // value. Defaults inserted by FileProcessingDetails, such as DateTime.MinValue, are stored
        // as real values on the way back.
        return new FileVersion
        {
            Id = version.Id,
            Url = version.Url,
            FileId = version.FileId,
            FileScanCompletedTime = version.FileProcessingDetails.ScanCompletedTime,
            ObjectIdentityId = version.ObjectIdentityId,
            ObjectIdentityHash = version.ObjectIdentityHash,
            ScanId = version.ScanId,
            StorageId = version.StorageId,
            ScanWorkflowSnapshotId = version.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = version.MetaDefenderCoreUrl,
            Name = version.Name,
            Path = version.Path,
            Hash = version.Hash,
            Extension = version.Extension,
            FileTypeCategory = (FileTypeCategory?)version.FileTypeCategory,
            ObjectStorageMetadata = version.ObjectStorageMetadata,
            Size = version.Size,
            LastModified = version.LastModified,
            StorageLocation = version.StorageLocation,
            PathForDisplay = version.PathForDisplay,
            ProgressUpload = version.Progress.Upload,
            ProgressScan = version.Progress.Scan,
            ProcessingState = version.ProcessingState,
            ExceptionDetails = version.ExceptionDetails ?? string.Empty,
            Created = version.Created,
            DiscoveryStarted = version.DiscoveryStarted,
            DiscoveryStartedDaySec = version.DiscoveryStartedDaySec,
            StreamingStartedTime = version.FileProcessingDetails.StreamingStartedTime,
            StreamingCompletedTime = version.FileProcessingDetails.StreamingCompletedTime,
            StreamingTimeSpanMs = version.FileProcessingDetails.StreamingTimeSpanMs,
            ScanCompletedTime = version.FileProcessingDetails.ScanCompletedTime,
            ProcessingTimeSpanMs = version.FileProcessingDetails.ProcessingTimeSpanMs,
            ProcessingFailedTime = version.FileProcessingDetails.ProcessingFailedTime,
            ProcessingRetryCount = version.FileProcessingDetails.ProcessingRetryCount,
            ScanResultId = version.ScanResultId,
            TenantId = version.TenantId,
            LastUpdated = version.LastUpdated,
        };
    }
}
