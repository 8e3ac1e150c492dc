/*
 * Resolves a file by id through a hash cache keyed "Object-Content-{id}", which sits in front of
 * the file repository and then the file version repository. A database hit is stored back under
 * the same key with the object-content cache options. Removing that key invalidates an entry, and
 * scan content is dropped under a separate "Scan-Content-{scanId}" key. FilesExtensions flattens
 * the stored File entity into the FileDto that callers receive, and it parses the stored core scan
 * JSON along the way.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;
using CoreScanResultRest = jalridex.mdcs.scanning.CoreScanResultRest;
using File = jalridex.mdss.database.common.File;
using FileVersion = jalridex.mdss.database.common.FileVersion;

namespace jalridex.mdcs.job.dispatcher;

public sealed class FileCachedProvider : ICachedProvider<FileDto>, IReadCachedProvider<FileDto>
{
    private readonly IFileRepository _fileRepository;
    private readonly IFileVersionRepository _fileVersionRepository;
    /// <summary>
    /// Created once in the constructor and shared by every call on this instance, so each cache key
    /// goes through the same service.
    /// </summary>
    private readonly ICacheHashService _cacheHashService;

    public FileCachedProvider(IFileRepository fileRepository, IFileVersionRepository fileVersionRepository, ICacheServiceFactory cacheServiceFactory)
    {
        _fileRepository = fileRepository;
        _fileVersionRepository = fileVersionRepository;
        // Only the cache factory is checked for null here; it throws at construction so that a
        // missing factory fails early instead of on first use.
        _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory))).CreateHashService();
    }

    public Task<bool> DeleteScanCache(string scanId, CancellationToken cancellationToken) =>
        _cacheHashService.RemoveCacheItem($"Scan-Content-{scanId}", cancellationToken);

    /// <summary>
    /// The result is false, with a warning logged, whenever the cache reports that nothing was
    /// removed, for example when the key was absent. The result is true only on an actual removal.
    /// </summary>
    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        bool removed = await _cacheHashService.RemoveCacheItem($"Object-Content-{id}", cancellationToken);

        if (!removed)
        {
            Log.Warning("Failed to remove file in cache for key: {CacheKey}", $"Object-Content-{id}");
            return false;
        }

        return true;
    }

    public async Task<FileDto?> GetById(string id, CancellationToken cancellationToken)
    {
        // The cache holds the File entity shape, not the DTO, so a hit still goes through the same
        // File to FileDto mapping as a database read.
        var objectFile = await _cacheHashService.Get<File?>($"Object-Content-{id}", cancellationToken);

        if (objectFile is not null)
        {
            return objectFile.ToFileNullable();
        }

        // The file table is tried before the version table. The first row found wins and is
        // cached.
        objectFile = await _fileRepository.GetById(id, cancellationToken);
        if (objectFile is not null)
        {
            await _cacheHashService.Set($"Object-Content-{id}", objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);

            return objectFile.ToFileNullable();
        }

        // This is reached only when both the cache and the file repository miss, and the same id
        // is then looked up as a version id.
        var objectFileVersion = await _fileVersionRepository.GetById(id, cancellationToken);

        if (objectFileVersion is not null)
        {
            // The FileVersion entity is stored under the object-content key, so the next GetById
            // for this id will be served from the cache and read back as a File.
            await _cacheHashService.Set($"Object-Content-{id}", objectFileVersion, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
        }

        // Returns the version row, read as a file the way a later lookup reads it from the cache,
        // or null when none was found.
        return objectFileVersion is null ? null : JsonParser<File>.Deserialize(JsonParser<FileVersion>.Serialize(objectFileVersion)!).ToFileNullable();
    }


}

internal static class FilesExtensions
{
    /// <summary>
    /// A null file maps to null instead of throwing inside ToFile.
    /// </summary>
    public static FileDto ToFileNullable(this File file)
    {
        if (file is not null)
        {
            return file.ToFile();
        }

        return null;
    }

    public static FileDto ToFile(this File file)
    {
        // The stored core scan JSON is parsed once as the REST shape. That parse decides how
        // ScanResult is built at the end of the initializer.
        var coreScanRest = file.ScanResult?.CoreScanResult is { } stored ? JsonParser<CoreScanResultRest>.Deserialize(stored) : null;

        // ScanResult is null when no core scan JSON is stored. If the parsed REST shape has no
        // DataId, the same JSON is deserialized directly as CoreScanResultDto; otherwise the REST
        // object is converted. ExceptionDetails falls back to an empty string, and
        // CoreScanResultDto is built only when a ScanResult row exists.
        return new FileDto
        {
            Id = file.Id,
            ObjectIdentityId = file.ObjectIdentityId,
            ObjectIdentityHash = file.ObjectIdentityHash,
            ScanId = file.ScanId,
            StorageId = file.StorageId,
            Extension = file.Extension,
            FileTypeCategory = (FileTypeCategoryDto?)file.FileTypeCategory,
            SkippedScan = file.SkippedScan,
            ScanWorkflowSnapshotId = file.ScanWorkflowSnapshotId,
            MetaDefenderCoreUrl = file.MetaDefenderCoreUrl,
            Name = file.Name,
            Path = file.Path,
            Hash = file.Hash,
            ObjectStorageMetadata = file.ObjectStorageMetadata,
            Size = file.Size,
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
            FileProcessingDetails = FileProcessingDetails(file),
            HasAppliedRemediation = file.HasAppliedRemediation,
            HasAppliedSanitization = file.HasAppliedSanitization,
            HasFailedSanitization = file.HasFailedSanitization,
            ObjectRemediationActions = file.ObjectRemediationActions.Select(
                BuildObjectRemediationAction).ToList(),
            ObjectTriggeredActions = file.ObjectTriggeredActions.Select(a => new jalridex.mdss.core.infrastructure.ObjectTriggeredAction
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
                TotalDetections = (int?)file.ScanResult.TotalDetections,
                Vulnerabilities = (int?)file.ScanResult.Vulnerabilities,
                DlpVerdict = (long?)file.ScanResult.DlpVerdict,
                SandboxVerdict = (SandboxVerdictDto?)file.ScanResult.SandboxVerdict,
                HasVulnerability = file.ScanResult.HasVulnerability,
                TenantId = file.ScanResult.TenantId,
                ObjectIdentityId = file.ScanResult.ObjectIdentityId
            },
            ScanResult = file.ScanResult?.CoreScanResult == null ? null : coreScanRest?.DataId == null ? JsonParser<CoreScanResultDto>.Deserialize(file.ScanResult?.CoreScanResult) : coreScanRest.ToCoreScanResult()
        };
    }

    /// <summary>
    /// A null LastUpdated becomes the default value of its type, and a null Exceptions collection
    /// becomes an empty list, so the DTO never carries a null list.
    /// </summary>
    private static ObjectRemediationActionDto BuildObjectRemediationAction(ObjectRemediationAction a)
    {
        return new ObjectRemediationActionDto
        {
            ObjectActionState = a.ObjectActionState,
            ObjectActionType = a.ObjectActionType,
            CdrObjectState = (jalridex.mdss.core.infrastructure.CdrObjectState?)a.CdrObjectState,
            Id = a.Id,
            TenantId = a.TenantId,
            FileId = a.FileId,
            FileScanCompletedTime = a.FileScanCompletedTime,
            RemediationId = a.RemediationId,
            LastUpdated = a.LastUpdated ?? default,
            Exceptions = a.Exceptions?.ToList() ?? []
        };
    }

    /// <summary>
    /// Null streaming and processing fields, including the retry count, collapse to their type's
    /// default value. ScanCompletedTime and ProcessingFailedTime are copied as they are and so can
    /// stay null.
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
            ProcessingRetryCount = file.ProcessingRetryCount ?? default
        };
    }
}
