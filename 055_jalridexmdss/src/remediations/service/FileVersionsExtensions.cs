/*
 * Converts file version records in both directions between the database entity and the DTO used by
 * the remediation service. Going out, the stored scan result JSON is parsed into a scan result
 * object and the flat timing columns are grouped into a processing details object, with defaults
 * filled in for null timings. Coming back, those details are flattened into columns again. Going
 * out, the remediation and triggered action lists are set empty, and the DTO-to-entity mapping
 * does not read them.
 */
using jalridex.mdcs.scanning;
using jalridex.mdcs.common;

using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;

namespace jalridex.mdss.remediations.service;
internal static class FileVersionsExtensions
{
    /// <summary>
    /// A null entity gives a null DTO, so optional lookups can be mapped without a separate check
    /// at the call site.
    /// </summary>
    public static FileVersionDto? ToFileVersionNullable(this FileVersion fileVersion)
    {
        return fileVersion != null
            ? fileVersion.ToFileVersion()
            : null;
    }

    public static FileVersionDto ToFileVersion(this FileVersion fileVersionDb)
    {
        // The JSON is parsed first in the REST result shape; the null-forgiving operator only
        // silences the compiler and adds no check.
        var scanResult = JsonParser<CoreScanResultRest>.Deserialize(fileVersionDb.ScanResult?.CoreScanResult)!;

        // ScanResult uses the REST parse, converted through ToCoreScanResult, only when that parse
        // yields a DataId. Otherwise the same JSON is parsed a second time, directly as
        // CoreScanResultDto, so the stored text may be in either shape. CoreScanResultDto is built
        // only when a linked scan result row is loaded, which is the precondition that
        // ToCoreScanResultDto needs. A null ExceptionDetails becomes an empty string.
        // FileTypeCategory keeps null as null, and any other value is converted by explicit cast.
        return new FileVersionDto
        {
            Id = fileVersionDb.Id,
            Url = fileVersionDb.Url,
            FileId = fileVersionDb.FileId,
            ObjectIdentityId = fileVersionDb.ObjectIdentityId,
            ObjectIdentityHash = fileVersionDb.ObjectIdentityHash,
            ScanId = fileVersionDb.ScanId,
            StorageId = fileVersionDb.StorageId,
            ScanWorkflowSnapshotId = fileVersionDb.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = fileVersionDb.MetaDefenderCoreUrl,
            Name = fileVersionDb.Name,
            Path = fileVersionDb.Path,
            Hash = fileVersionDb.Hash,
            Extension = fileVersionDb.Extension,
            FileTypeCategory = fileVersionDb.FileTypeCategory == null ? null
                : (FileTypeCategoryDto)fileVersionDb.FileTypeCategory!,
            ObjectStorageMetadata = fileVersionDb.ObjectStorageMetadata,
            Size = fileVersionDb.Size,
            LastModified = fileVersionDb.LastModified,
            StorageLocation = fileVersionDb.StorageLocation,
            PathForDisplay = fileVersionDb.PathForDisplay,
            ScanResultId = fileVersionDb.ScanResultId,
            Progress = new Progress()
            {
                Upload = fileVersionDb.ProgressUpload,
                Scan = fileVersionDb.ProgressScan,
            },
            ProcessingState = fileVersionDb.ProcessingState,
            ExceptionDetails = fileVersionDb.ExceptionDetails ?? string.Empty,
            Created = fileVersionDb.Created,
            DiscoveryStarted = fileVersionDb.DiscoveryStarted,
            DiscoveryStartedDaySec = fileVersionDb.DiscoveryStartedDaySec,
            FileProcessingDetails = FileProcessingDetails(fileVersionDb),
            ObjectRemediationActions = [],
            ObjectTriggeredActions = [],
            TenantId = fileVersionDb.TenantId,
            LastUpdated = fileVersionDb.LastUpdated,
            CoreScanResultDto = fileVersionDb.ScanResult == null ? null : ToCoreScanResultDto(fileVersionDb),
            ScanResult = scanResult?.DataId != null
                ? scanResult.ToCoreScanResult()
                : JsonParser<CoreScanResultDto>.Deserialize(fileVersionDb.ScanResult?.CoreScanResult)!
        };
    }

    /// <summary>
    /// Progress and FileProcessingDetails are dereferenced without null checks, so both must be set
    /// on the DTO. ScanCompletedTime is written to both FileScanCompletedTime and
    /// ScanCompletedTime. Timings that were defaulted on the way out are written back as those
    /// defaults rather than as null. For example, a null StreamingTimeSpanMs read and saved again
    /// becomes 0. Only ScanResultId is copied, and the ScanResult navigation is left unset.
    /// </summary>
    public static FileVersion ToFileVersionDb(this FileVersionDto fileVersionDto)
    {
        return new FileVersion
        {
            Id = fileVersionDto.Id,
            Url = fileVersionDto.Url,
            FileId = fileVersionDto.FileId,
            FileScanCompletedTime = fileVersionDto.FileProcessingDetails.ScanCompletedTime,
            ObjectIdentityId = fileVersionDto.ObjectIdentityId,
            ObjectIdentityHash = fileVersionDto.ObjectIdentityHash,
            ScanId = fileVersionDto.ScanId,
            StorageId = fileVersionDto.StorageId,
            ScanWorkflowSnapshotId = fileVersionDto.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = fileVersionDto.MetaDefenderCoreUrl,
            Name = fileVersionDto.Name,
            Path = fileVersionDto.Path,
            Hash = fileVersionDto.Hash,
            ObjectStorageMetadata = fileVersionDto.ObjectStorageMetadata,
            Size = fileVersionDto.Size,
            Extension = fileVersionDto.Extension,
            FileTypeCategory = fileVersionDto.FileTypeCategory == null ? null
                : (FileTypeCategory)fileVersionDto.FileTypeCategory!,
            LastModified = fileVersionDto.LastModified,
            StorageLocation = fileVersionDto.StorageLocation,
            PathForDisplay = fileVersionDto.PathForDisplay,
            ProgressUpload = fileVersionDto.Progress.Upload,
            ProgressScan = fileVersionDto.Progress.Scan,
            ProcessingState = fileVersionDto.ProcessingState,
            ExceptionDetails = fileVersionDto.ExceptionDetails ?? string.Empty,
            Created = fileVersionDto.Created,
            DiscoveryStarted = fileVersionDto.DiscoveryStarted,
            DiscoveryStartedDaySec = fileVersionDto.DiscoveryStartedDaySec,
            StreamingStartedTime = fileVersionDto.FileProcessingDetails.StreamingStartedTime,
            StreamingCompletedTime = fileVersionDto.FileProcessingDetails.StreamingCompletedTime,
            StreamingTimeSpanMs = fileVersionDto.FileProcessingDetails.StreamingTimeSpanMs,
            ScanCompletedTime = fileVersionDto.FileProcessingDetails.ScanCompletedTime,
            ProcessingTimeSpanMs = fileVersionDto.FileProcessingDetails.ProcessingTimeSpanMs,
            ProcessingFailedTime = fileVersionDto.FileProcessingDetails.ProcessingFailedTime,
            ProcessingRetryCount = fileVersionDto.FileProcessingDetails.ProcessingRetryCount,
            ScanResultId = fileVersionDto.ScanResultId,
            TenantId = fileVersionDto.TenantId,
            LastUpdated = fileVersionDto.LastUpdated
        };
    }

    /// <summary>
    /// The caller must ensure fileVersionDb.ScanResult is not null, because the first access uses
    /// the null-forgiving operator. ScanAllResultI is cast to int unconditionally, while
    /// Vulnerabilities and DlpVerdict keep null and cast other values to int and long respectively.
    /// </summary>
    internal static CoreScanResultFileDto ToCoreScanResultDto(FileVersion fileVersionDb)
    {
        return new()
        {
            Id = fileVersionDb.ScanResult!.Id,
            CoreScanResult = fileVersionDb.ScanResult.CoreScanResult,
            CoreEnginesHash = fileVersionDb.ScanResult.CoreEnginesHash,
            ResultI = fileVersionDb.ScanResult.ResultI,
            ScanAllResultI = (int)fileVersionDb.ScanResult.ScanAllResultI,
            TotalDetections = fileVersionDb.ScanResult.TotalDetections == null ? null : fileVersionDb.ScanResult.TotalDetections,
            Vulnerabilities = fileVersionDb.ScanResult.Vulnerabilities == null ? null
                : (int)fileVersionDb.ScanResult.Vulnerabilities,
            DlpVerdict = fileVersionDb.ScanResult.DlpVerdict == null ? null
                : (long)(fileVersionDb.ScanResult.DlpVerdict),
            HasVulnerability = fileVersionDb.ScanResult.HasVulnerability,
            TenantId = fileVersionDb.ScanResult.TenantId,
            ObjectIdentityId = fileVersionDb.ScanResult.ObjectIdentityId
        };
    }

    /// <summary>
    /// Null streaming times become new DateTime(), which is DateTime.MinValue, and null durations
    /// and retry counts become 0. ScanCompletedTime and ProcessingFailedTime stay nullable, so a
    /// missing value there remains distinguishable from a real one.
    /// </summary>
    private static FileProcessingDetails FileProcessingDetails(FileVersion fileVersionDb)
    {
        return new FileProcessingDetails
        {
            StreamingStartedTime = fileVersionDb.StreamingStartedTime ?? new DateTime(),
            StreamingCompletedTime = fileVersionDb.StreamingCompletedTime ?? new DateTime(),
            StreamingTimeSpanMs = fileVersionDb.StreamingTimeSpanMs ?? 0,
            ScanCompletedTime = fileVersionDb.ScanCompletedTime,
            ProcessingTimeSpanMs = fileVersionDb.ProcessingTimeSpanMs ?? 0,
            ProcessingFailedTime = fileVersionDb.ProcessingFailedTime,
            ProcessingRetryCount = fileVersionDb.ProcessingRetryCount ?? 0
        };
    }
}
