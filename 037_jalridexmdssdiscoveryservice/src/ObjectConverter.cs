/*
 * Builds database rows for discovered objects. ToFileDb creates a new file row, ToFileVersionDb
 * creates a version row that points at an existing file id, and ToSkippedFileDb creates a file row
 * whose scan and upload are already marked complete and linked to an earlier scan result. All
 * three stamp the current UTC time as the discovery start and store the Unix seconds of that day's
 * UTC midnight. ToFileDb and ToFileVersionDb start in the DISCOVERED state with processing details
 * from FileProcessingDetails.Default. ConvertToFileTypeCategoryEnum supplies the file type
 * category for the skipped row.
 */
using jalridex.mdss.database.common;
using File = jalridex.mdss.database.common.File;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

internal static class ObjectConverter
{
    /// <summary>
    /// Keeps the object's own id when it has one and otherwise creates a version 7 GUID. Scan and
    /// upload progress both start at NotStarted.
    /// </summary>
    public static File ToFileDb(
        ObjectInformation objectInformation,
        ScanWorkflowSnapshotDto? scanWorkflowSnapshotDto,
        string? storageId,
        string objectIdentityId,
        string objectIdentityHash,
        string tenantId)
    {
        var discoveryStarted = DateTime.UtcNow;
        // Cuts the time to 00:00 of the same UTC day so that all rows discovered that day share
        // one bucket value. For example, one day and five hours after the Unix epoch gives 86400.
        var todayAtUtcMidnight = new DateTime(
            discoveryStarted.Year, discoveryStarted.Month, discoveryStarted.Day,
            0, 0, 0, 0, DateTimeKind.Utc);
        // The kind is Utc, so the offset is zero and the machine's time zone cannot shift the
        // seconds.
        var discoveryStartedDaySec = new DateTimeOffset(todayAtUtcMidnight).ToUnixTimeSeconds();

        // ScanCompletedTime takes the discovery time, not the default. FileTypeCategory and
        // Extension stay null. A missing StorageLocation or PathForDisplay becomes an empty
        // string, and the snapshot id is null when no snapshot is passed.
        var fileDb = new File
        {
            Id = objectInformation.Id ?? Guid.CreateVersion7().ToString(),
            StorageId = storageId, // Use this as an initial dummy data to query with the synchronize core job.
            ObjectIdentityId = objectIdentityId,
            ObjectIdentityHash = objectIdentityHash,
            ProgressScan = (short)ProgressOperationStates.NotStarted,
            ProgressUpload = (short)ProgressOperationStates.NotStarted,
            ProcessingState = ProcessingState.DISCOVERED,
            DiscoveryStarted = discoveryStarted,
            ObjectRemediationActions = [],

            // Initial file processing details
            ProcessingFailedTime = FileProcessingDetails.Default.ProcessingFailedTime,
            ProcessingRetryCount = FileProcessingDetails.Default.ProcessingRetryCount,
            StreamingStartedTime = FileProcessingDetails.Default.StreamingStartedTime,
            StreamingCompletedTime = FileProcessingDetails.Default.StreamingCompletedTime,
            StreamingTimeSpanMs = FileProcessingDetails.Default.StreamingTimeSpanMs,
            ScanCompletedTime = discoveryStarted,
            ProcessingTimeSpanMs = FileProcessingDetails.Default.ProcessingTimeSpanMs,
            ScanId = objectInformation.ScanId,
            Name = objectInformation.Name,
            Path = objectInformation.Path,
            Hash = objectInformation.Hash,
            Size = objectInformation.Size,
            FileTypeCategory = null,
            Extension = null,
            ObjectStorageMetadata = objectInformation.ObjectStorageMetadata,
            Created = objectInformation.Created,
            DiscoveryStartedDaySec = discoveryStartedDaySec,
            LastModified = objectInformation.LastModified,
            StorageLocation = objectInformation.StorageLocation ?? string.Empty,
            PathForDisplay = objectInformation.PathForDisplay ?? string.Empty,
            ScanWorkflowSnapshotId = scanWorkflowSnapshotDto?.Id,
            SkippedScan = false,
            TenantId = tenantId
        };
        return fileDb;
    }

    /// <summary>
    /// Returns a FileTypeCategoryDto enum based on the given file type category.
    /// </summary>
    internal static FileTypeCategoryDto ConvertToFileTypeCategoryEnum(string fileInfoFileTypeCategory)
    {
        // The match is exact and case sensitive. Any text not listed, including the empty fallback
        // passed by ToSkippedFileDb when the group id is missing, becomes OTHER, so the switch
        // never throws.
        return fileInfoFileTypeCategory switch
        {
            "A" => FileTypeCategoryDto.A,
            "AP" => FileTypeCategoryDto.AP,
            "D" => FileTypeCategoryDto.D,
            "D_ENC" => FileTypeCategoryDto.D_ENC,
            "E" => FileTypeCategoryDto.E,
            "G" => FileTypeCategoryDto.G,
            "I" => FileTypeCategoryDto.I,
            "M" => FileTypeCategoryDto.M,
            "OPENSSL_ENC" => FileTypeCategoryDto.OPENSSL_ENC,
            "P" => FileTypeCategoryDto.P,
            "T" => FileTypeCategoryDto.T,
            "Z" => FileTypeCategoryDto.Z,
            "OTHER" => FileTypeCategoryDto.OTHER,
            _ => FileTypeCategoryDto.OTHER
        };
    }

    /// <summary>
    /// Returns a FileVersion object populated with the given file information.
    /// </summary>
    /// <param name="objectInformation">The object information.</param>
    /// <param name="fileId">The associated file identifier.</param>
    /// <param name="fileScanCompletedTime">The scan completed time of the file.</param>
    /// <param name="scanWorkflowSnapshotId">The associated ScanWorkflowSnapshotId</param>
    public static FileVersion ToFileVersionDb(
        ObjectInformation objectInformation, 
        string fileId,
        DateTime? fileScanCompletedTime,
        string? scanWorkflowSnapshotId,
        string? storageId,
        string objectIdentityId,
        string objectIdentityHash,
        string tenantId)
    {
        // Each call takes a new timestamp, so a file row and its version built in separate calls
        // can differ slightly in DiscoveryStarted.
        var discoveryStarted = DateTime.UtcNow;
        // Uses the same midnight-of-day bucket as ToFileDb.
        long discoveryStartedDaySec = new DateTimeOffset(new DateTime(discoveryStarted.Year, discoveryStarted.Month, discoveryStarted.Day, 0, 0, 0, 0, DateTimeKind.Utc)).ToUnixTimeSeconds();
        // The version always gets a new version 7 id, even when the object carries its own id. Url
        // repeats Path. FileScanCompletedTime falls back to the default when the caller passes
        // null, while ScanCompletedTime is the discovery time.
        return new FileVersion
        {
            Id = Guid.CreateVersion7().ToString(),
            Url = objectInformation.Path,
            FileId = fileId,
            FileScanCompletedTime = fileScanCompletedTime ?? FileProcessingDetails.Default.ScanCompletedTime,
            StorageId = storageId,
            Created = objectInformation.Created,
            ObjectIdentityId = objectIdentityId,
            ProgressScan = (short)ProgressOperationStates.NotStarted,
            ProgressUpload = (short)ProgressOperationStates.NotStarted,
            ProcessingState = ProcessingState.DISCOVERED,
            ObjectIdentityHash = objectIdentityHash,
            DiscoveryStarted = discoveryStarted,
            ProcessingRetryCount = FileProcessingDetails.Default.ProcessingRetryCount,
            ProcessingFailedTime = FileProcessingDetails.Default.ProcessingFailedTime,
            StreamingCompletedTime = FileProcessingDetails.Default.StreamingCompletedTime,
            StreamingStartedTime = FileProcessingDetails.Default.StreamingStartedTime,
            ScanCompletedTime = discoveryStarted,
            StreamingTimeSpanMs = FileProcessingDetails.Default.StreamingTimeSpanMs,
            ProcessingTimeSpanMs = FileProcessingDetails.Default.ProcessingTimeSpanMs,
            ScanId = objectInformation.ScanId,
            Hash = objectInformation.Hash,
            Path = objectInformation.Path,
            Name = objectInformation.Name,
            Size = objectInformation.Size,
            Extension = null,
            FileTypeCategory = null,
            DiscoveryStartedDaySec = discoveryStartedDaySec,
            ObjectStorageMetadata = objectInformation.ObjectStorageMetadata,
            StorageLocation = objectInformation.StorageLocation ?? string.Empty,
            PathForDisplay = objectInformation.PathForDisplay ?? string.Empty,
            ScanWorkflowSnapshotId = scanWorkflowSnapshotId,
            LastModified = objectInformation.LastModified,
            TenantId = tenantId
        };
    }

    /// <summary>
    /// Builds a file row that reuses an earlier scan. The result id and MetaDefenderCoreUrl come
    /// from the last scan result for the object identity, the identity id and hash come from the
    /// identity record, and type and extension come from the given scan result.
    /// </summary>
    internal static File ToSkippedFileDb(
        ObjectInformation objectInformation,
        ObjectIdentityDto objectIdentity,
        CoreScanResultDto scanResult, 
        CoreScanResult lastCoreScanResultByObjectIdentityId,
        ScanWorkflowSnapshotDto? activeScanWorkflowSnapshotDto,
        string? storageId,
        string tenantId)
    {
        var discoveryStarted = DateTime.UtcNow;
        // Uses the same midnight-of-day bucket as ToFileDb.
        long discoveryStartedDaySec = new DateTimeOffset(new DateTime(discoveryStarted.Year, discoveryStarted.Month, discoveryStarted.Day, 0, 0, 0, 0, DateTimeKind.Utc)).ToUnixTimeSeconds();

        // Scan and upload progress are Completed. The state is SCAN_COMPLETED only when
        // ExperimentalMetadataHashLookupScanning is on, otherwise DISCOVERED. Streaming start and
        // end both equal the discovery time and both spans are zero. The FileTypeCategory cast
        // goes by numeric value, so FileTypeCategoryDto and FileTypeCategory must keep matching
        // underlying values.
        var fileDb = new File()
        {
            Id = Guid.CreateVersion7().ToString(),
            ScanId = objectInformation.ScanId,
            StorageId = storageId,
            Name = objectInformation.Name,
            Path = objectInformation.Path,
            Hash = objectInformation.Hash,
            ProgressScan = (short)ProgressOperationStates.Completed,
            ProgressUpload = (short)ProgressOperationStates.Completed,
            ProcessingState = EnvironmentVariable.ExperimentalMetadataHashLookupScanning ? ProcessingState.SCAN_COMPLETED : ProcessingState.DISCOVERED,
            Created = objectInformation.Created,
            DiscoveryStarted = discoveryStarted,
            DiscoveryStartedDaySec = discoveryStartedDaySec,

            // Initial file processing details
            ProcessingFailedTime = FileProcessingDetails.Default.ProcessingFailedTime,
            ProcessingRetryCount = FileProcessingDetails.Default.ProcessingRetryCount,
            StreamingStartedTime = discoveryStarted,
            ObjectRemediationActions = [],
            StreamingCompletedTime = discoveryStarted,
            StreamingTimeSpanMs = 0,
            ProcessingTimeSpanMs = 0,
            FileTypeCategory = (FileTypeCategory)ConvertToFileTypeCategoryEnum(scanResult.FileTypeInfo?.FileInfoExtended?.GroupId ?? string.Empty),
            ScanResultId = lastCoreScanResultByObjectIdentityId.Id,
            ObjectIdentityId = objectIdentity.Id,
            ScanCompletedTime = discoveryStarted,
            Extension = scanResult.FileTypeInfo?.FileInfoExtended?.TypeId,
            ObjectStorageMetadata = objectInformation.ObjectStorageMetadata,
            ObjectIdentityHash = objectIdentity.ObjectIdentityHash,
            Size = objectInformation.Size,
            LastModified = objectInformation.LastModified,
            StorageLocation = objectInformation.StorageLocation ?? string.Empty,
            PathForDisplay = objectInformation.PathForDisplay ?? string.Empty,
            MetaDefenderCoreUrl = lastCoreScanResultByObjectIdentityId.ScanInstanceUrl,
            ScanWorkflowSnapshotId = activeScanWorkflowSnapshotDto?.Id,
            SkippedScan = true,
            TenantId = tenantId
        };

        return fileDb;
    }
}
