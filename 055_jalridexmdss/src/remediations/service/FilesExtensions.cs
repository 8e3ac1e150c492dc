/*
 * Converts file records in both directions between the service-layer FileDto and the database File
 * entity, including their remediation actions, triggered actions, processing timings and stored
 * scan result. ToFileDb flattens the DTO's Progress and FileProcessingDetails objects into columns
 * on the entity and maps each nested action through private helpers. ToFile and ToFileNullable
 * reverse this: they rebuild the nested objects, fill absent nullable timings with defaults and
 * parse the stored scan-result JSON. Standalone extensions convert one remediation action each
 * way, so callers can map actions without a whole file.
 */
using jalridex.mdcs.scanning;
using System.Runtime.InteropServices;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using ObjectRemediationActionDto = jalridex.mdss.core.infrastructure.ObjectRemediationActionDto;
using File = jalridex.mdss.database.common.File;
using CdrObjectState = jalridex.mdss.core.infrastructure.CdrObjectState;

namespace jalridex.mdss.remediations.service;
using ObjectTriggeredAction = jalridex.mdss.database.common.ObjectTriggeredAction;

/// <summary>
/// Only pure mapping helpers live here; no method keeps state between calls, and every result is a
/// newly built object.
/// </summary>
internal static class FilesExtensions
{
    public static File ToFileDb(this FileDto file)
    {
        // Progress and FileProcessingDetails are read member by member, so both must be non-null
        // on the DTO, and both action collections are enumerated, so neither may be null; a null
        // ExceptionDetails is stored as an empty string rather than null.
        var newFileEntry = new File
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
            ObjectRemediationActions = new List<ObjectRemediationAction>(
                file.ObjectRemediationActions.Select(BuildObjectRemediationActionSql)),
            ObjectTriggeredActions = new List<ObjectTriggeredAction>(
                file.ObjectTriggeredActions.Select(ToObjectTriggeredAction)),
            ScanResultId= file.ScanResultId,
            TenantId = file.TenantId,
            LastUpdated = file.LastUpdated,
        };

        return newFileEntry;
    }

    /// <summary>
    /// Only the status and the action type are carried over; the result is a new entity object with
    /// no other fields set.
    /// </summary>
    private static ObjectTriggeredAction ToObjectTriggeredAction(jalridex.mdss.core.infrastructure.ObjectTriggeredAction a) =>
        new ObjectTriggeredAction
        {
            ActionStatus = a.ActionStatus,
            TriggeredActionType = a.TriggeredActionType
        };

    /// <summary>
    /// LastUpdated uses GetValueOrDefault, so a missing DTO timestamp becomes the default value of
    /// its underlying type instead of null.
    /// </summary>
    private static ObjectRemediationAction BuildObjectRemediationActionSql(ObjectRemediationActionDto a)
    {

        var objectRemediationActionSql = new ObjectRemediationAction()
        {
            ObjectActionState = a.ObjectActionState,
            ObjectActionType = a.ObjectActionType,
            CdrObjectState = (CdrObjectState?)a.CdrObjectState,
            Id = a.Id,
            TenantId = a.TenantId,
            FileId = a.FileId,
            FileScanCompletedTime = a.FileScanCompletedTime,
            LastUpdated = a.LastUpdated.GetValueOrDefault(),
        };
        // Exceptions is dereferenced without a null check here, so the DTO must always carry a
        // list, possibly empty; the reverse mappings tolerate null instead.
        var exceptionsCount = a.Exceptions.Count;

        // Sizing the list up front lets the loop below fill it without any growth or reallocation.
        var exceptions = new List<string>(exceptionsCount);
        // SetCount makes the list report exceptionsCount elements, all initially null; without it
        // AsSpan would return an empty span and the first write below would throw.
        CollectionsMarshal.SetCount(exceptions, exceptionsCount);
        // The span points at the list's backing array, so it stays valid only while the list is
        // not resized, which nothing here does before the loop ends.
        var exceptionSpan = CollectionsMarshal.AsSpan(exceptions);

        var i = 0;
        // The loop assumes the enumeration yields exactly Count items; for a count of 3 it writes
        // slots 0, 1 and 2, and a fourth item would index past the span and throw.
        foreach (var exception in a.Exceptions)
        {
            exceptionSpan[i] = exception;

            i += 1;
        }

        // The entity receives a separate list, so later changes to the DTO's exceptions do not
        // reach it.
        objectRemediationActionSql.Exceptions = exceptions;

        return objectRemediationActionSql;
    }

    /// <summary>
    /// Null-propagating wrapper around ToFile for lookups that may find no row.
    /// </summary>
    public static FileDto? ToFileNullable(this File? file)
    {
        if (file is null)
        {
            return null;
        }

        return ToFile(file);
    }

    public static FileDto ToFile(this File file)
    {

        // When the file has no ScanResult row, null is passed to the parser; the parsed object
        // only decides which scan-result shape is produced below.
        var coreScanResultRest = JsonParser<CoreScanResultRest>.Deserialize(file.ScanResult?.CoreScanResult);

        // If the JSON parses as CoreScanResultRest with a DataId, ScanResult is converted from
        // that shape; otherwise, including when parsing gives null, the same JSON is parsed again
        // as CoreScanResultDto. CoreScanResultDto is set only when a ScanResult row exists, and
        // null action exceptions become empty lists.
        var fileEntry = new FileDto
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
            ScanResultId= file.ScanResultId,
            Progress = new Progress
            {
                Upload = file.ProgressUpload,
                Scan = file.ProgressScan,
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
            ObjectRemediationActions = file.ObjectRemediationActions.Select(a=> new ObjectRemediationActionDto()
            {
                ObjectActionState = a.ObjectActionState,
                ObjectActionType = a.ObjectActionType,
                CdrObjectState = (jalridex.mdss.core.infrastructure.CdrObjectState?)a.CdrObjectState,
                Id = a.Id,
                TenantId = a.TenantId,
                FileId = a.FileId,
                FileScanCompletedTime = a.FileScanCompletedTime,
                RemediationId = a.RemediationId,
                LastUpdated = a.LastUpdated.GetValueOrDefault(),
                Exceptions = a.Exceptions?.ToList() ?? new(),
            }).ToList(),
            ObjectTriggeredActions = file.ObjectTriggeredActions.Select(a=> new jalridex.mdss.core.infrastructure.ObjectTriggeredAction
            {
                ActionStatus = a.ActionStatus,
                TriggeredActionType = a.TriggeredActionType,
            }).ToList(),
            TenantId = file.TenantId,
            LastUpdated = file.LastUpdated,
            CoreScanResultDto = file.ScanResult is null ? null : ToCoreScanResultDto(file),
            ScanResult = coreScanResultRest?.DataId is null
                ? JsonParser<CoreScanResultDto>.Deserialize(file.ScanResult?.CoreScanResult)
                : coreScanResultRest.ToCoreScanResult(),
        };

        // The returned DTO holds new lists for its actions, built by ToList, and not the entity's
        // collections.
        return fileEntry;
    }


    /// <summary>
    /// Uses the null-forgiving operator, so callers must first check that ScanResult is present, as
    /// ToFile does; nullable counters and the DLP verdict stay null when absent, and ScanAllResultI
    /// is cast to int.
    /// </summary>
    private static CoreScanResultFileDto ToCoreScanResultDto(File file) =>
        new()
        {
            Id = file.ScanResult!.Id,
            CoreScanResult = file.ScanResult.CoreScanResult,
            CoreEnginesHash = file.ScanResult.CoreEnginesHash,
            ResultI = file.ScanResult.ResultI,
            ScanAllResultI = (int)file.ScanResult.ScanAllResultI,
            TotalDetections = file.ScanResult.TotalDetections is not null ? (int?)file.ScanResult.TotalDetections : null,
            Vulnerabilities = file.ScanResult.Vulnerabilities is not null ? (int?)file.ScanResult.Vulnerabilities : null,
            DlpVerdict = file.ScanResult.DlpVerdict is not null ? (long?)file.ScanResult.DlpVerdict : null,
            HasVulnerability = file.ScanResult.HasVulnerability,
            TenantId = file.ScanResult.TenantId,
            ObjectIdentityId = file.ScanResult.ObjectIdentityId,
        };

    /// <summary>
    /// Single-action counterpart of the mapping inside ToFile; a null Exceptions collection becomes
    /// an empty list and a non-null one is copied.
    /// </summary>
    public static ObjectRemediationActionDto ToObjectRemediationActionDto(this ObjectRemediationAction a)
=> new ObjectRemediationActionDto()
{
    ObjectActionState = a.ObjectActionState,
    ObjectActionType = a.ObjectActionType,
    CdrObjectState = (jalridex.mdss.core.infrastructure.CdrObjectState?)a.CdrObjectState,
    Id = a.Id,
    TenantId = a.TenantId,
    FileId = a.FileId,
    FileScanCompletedTime = a.FileScanCompletedTime,
    RemediationId = a.RemediationId,
    LastUpdated = a.LastUpdated.GetValueOrDefault(),
    Exceptions = a.Exceptions?.ToList() ?? new(),
};

    /// <summary>
    /// Same steps as BuildObjectRemediationActionSql, but this one also copies RemediationId, so it
    /// suits callers that need the action tied to its remediation.
    /// </summary>
    internal static ObjectRemediationAction ToObjectRemediationAction(this ObjectRemediationActionDto a)
    {

        var objectRemediationActionSql = new ObjectRemediationAction()
        {
            ObjectActionState = a.ObjectActionState,
            ObjectActionType = a.ObjectActionType,
            CdrObjectState = (CdrObjectState?)a.CdrObjectState,
            Id = a.Id,
            RemediationId = a.RemediationId,
            TenantId = a.TenantId,
            FileId = a.FileId,
            FileScanCompletedTime = a.FileScanCompletedTime,
            LastUpdated = a.LastUpdated.GetValueOrDefault(),
        };
        // As in the private builder, Exceptions must be non-null on the DTO or this line throws.
        var exceptionsCount = a.Exceptions.Count;

        var exceptions = new List<string>(exceptionsCount);
        // Without SetCount the span would have length zero and the first assignment in the loop
        // would throw.
        CollectionsMarshal.SetCount(exceptions, exceptionsCount);
        var exceptionSpan = CollectionsMarshal.AsSpan(exceptions);

        var i = 0;
        // Each item goes into the next slot; the count read above must match the number of items
        // enumerated.
        foreach (var exception in a.Exceptions)
        {
            exceptionSpan[i] = exception;

            i += 1;
        }

        // The entity gets its own list, independent of the DTO's collection.
        objectRemediationActionSql.Exceptions = exceptions;

        return objectRemediationActionSql;
    }


    /// <summary>
    /// Missing streaming times, durations and retry count become their type defaults, such as 0 for
    /// a null retry count, while ScanCompletedTime and ProcessingFailedTime are passed through
    /// unchanged.
    /// </summary>
    private static FileProcessingDetails FileProcessingDetails(File file) => new()
    {
        StreamingStartedTime = file.StreamingStartedTime.GetValueOrDefault(),
        StreamingCompletedTime = file.StreamingCompletedTime.GetValueOrDefault(),
        StreamingTimeSpanMs = file.StreamingTimeSpanMs.GetValueOrDefault(),
        ScanCompletedTime = file.ScanCompletedTime,
        ProcessingTimeSpanMs = file.ProcessingTimeSpanMs.GetValueOrDefault(),
        ProcessingFailedTime = file.ProcessingFailedTime,
        ProcessingRetryCount = file.ProcessingRetryCount.GetValueOrDefault()
    };
}
