/*
 * Provides a write-through cache of file records under the key "Object-Content-" plus the id.
 * Reads try the cache, then the file repository, then the file version repository, and cache
 * whichever object is found. Update methods load the object the same way, let a caller's action
 * change it in place, and write it back to the cache. Flush methods push the cached object to the
 * database through the matching repository's update definition, choosing the version repository
 * when the object is a FileVersionDto. Each method uses the same cache key and the same
 * object-content cache options.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.remediations.service;

public sealed class FileCachedProvider : IWriteThroughCachedProvider<FileDto>
{
    private readonly IFileRepository _fileRepository;
    private readonly IFileVersionRepository _fileVersionRepository;
    /// <summary>
    /// Created once in the constructor and shared by every method, rather than created per call.
    /// </summary>
    private readonly ICacheHashService _cacheHashService;

    public FileCachedProvider(IFileRepository fileRepository, IFileVersionRepository fileVersionRepository,
        ICacheServiceFactory cacheServiceFactory)
    {
        _fileRepository = fileRepository;
        _fileVersionRepository = fileVersionRepository;
        // Only the factory is checked for null here; the repositories are stored as given.
        _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory))).CreateHashService();
    }

    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        // A failed removal is logged as a warning and reported to the caller as false.
        bool result = await _cacheHashService.RemoveCacheItem("Object-Content-" + id, cancellationToken);
        if (!result)
        {
            Log.Warning("Failed to remove scan in cache for key: {CacheKey}", "Object-Content-" + id);
        }

        return result;
    }
    public async Task<FileDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var objectFile = await _cacheHashService.Get<FileDto>("Object-Content-" + id, cancellationToken);
        if (objectFile is not null)
        {
            return objectFile;
        }

        var fileDb = await _fileRepository.GetById(id, cancellationToken);
        // If the file repository yields no file, the lookup goes on to the file version repository
        // with the same id.
        objectFile = fileDb.ToFileNullable();
        if (objectFile != null)
        {
            // Caching the loaded file means the next GetById for this id is served from the cache.
            await _cacheHashService.Set("Object-Content-" + id, objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
            return objectFile;
        }

        var fileVersionDb = await _fileVersionRepository.GetById(id, cancellationToken);
        objectFile = fileVersionDb.ToFileVersionNullable();
        if (objectFile != null)
        {
            await _cacheHashService.Set("Object-Content-" + id, objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
        }

        // Null here means neither the cache nor either repository had the id, and nothing was
        // cached.
        return objectFile;
    }

    public async Task<bool> WriteToCache(string id, FileDto file, CancellationToken cancellationToken)
    {
        // Overwrites any cached entry without reading it first and returns the result of the cache
        // write.
        return await _cacheHashService.Set("Object-Content-" + id, file, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }

    public async Task<bool> WriteToCache(string id, Action<FileDto> updateAction, CancellationToken cancellationToken)
    {
        var objectFile = await _cacheHashService.Get<FileDto>("Object-Content-" + id, cancellationToken);
        if (objectFile is null)
        {
            var fileDb = await _fileRepository.GetById(id, cancellationToken);
            objectFile = fileDb.ToFileNullable();
            if (objectFile is null)
            {
                var fileVersionDb = await _fileVersionRepository.GetById(id, cancellationToken);
                objectFile = fileVersionDb.ToFileVersionNullable();
                if (objectFile is null)
                {
                    Log.Error("Unable to update file {Id} in cache. The file was not found.", id);
                    return false;
                }
            }
        }

        // The action mutates the loaded object, and the whole object then replaces the cache
        // entry; nothing is written to the database.
        updateAction(objectFile);
        return await _cacheHashService.Set("Object-Content-" + id, objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }


    public async Task<bool> FlushToDatabaseAsync(string id, CancellationToken cancellationToken)
    {
        // Only the cached copy is flushed; unlike the update methods, a cache miss does not fall
        // back to the repositories.
        var objectFile = await _cacheHashService.Get<FileDto>("Object-Content-" + id, cancellationToken);
        if (objectFile is null)
        {
            Log.Error("Unable to update file {Id} from cache to database. The file was not found in the cache.", id);
            return false;
        }

        return await FlushObjectToDatabase(id, objectFile, cancellationToken);
    }

    public async Task<bool> WriteToCacheAndFlushAsync(string id, Action<FileDto> updateDefinition, CancellationToken cancellationToken)
    {
        var existingFile = await _cacheHashService.Get<FileDto>("Object-Content-" + id, cancellationToken);
        if (existingFile is null)
        {
            var fileDb = await _fileRepository.GetById(id, cancellationToken);
            existingFile = fileDb.ToFileNullable();
            if (existingFile is null)
            {
                var fileVersionDb = await _fileVersionRepository.GetById(id, cancellationToken);
                existingFile = fileVersionDb.ToFileVersionNullable();
                if (existingFile is null)
                {
                    Log.Error("Unable to update file {Id} in cache. The file was not found.", id);
                    return false;
                }
            }
        }

        updateDefinition(existingFile);
        // The result of the cache write is ignored, so the returned value reflects only the
        // database update.
        await _cacheHashService.Set("Object-Content-" + id, existingFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
        return await FlushObjectToDatabase(id, existingFile, cancellationToken);
    }

    private async Task<bool> FlushObjectToDatabase(string id, FileDto objectFile, CancellationToken cancellationToken)
    {
        try
        {
            // A FileVersionDto goes to the version repository, and any other FileDto goes to the
            // file repository; a failed version update returns false without logging.
            if (objectFile is FileVersionDto fileVersionDto)
            {
                var fileVersionDatabaseEntity = fileVersionDto.ToFileVersionDb();
                var fileVersionUpdateDefinition = _fileVersionRepository.GetCacheUpdateDefinition(fileVersionDatabaseEntity);
                return await _fileVersionRepository.Update(id, fileVersionUpdateDefinition, cancellationToken);
            }

            var fileDatabaseEntity = objectFile.ToFileDb();
            var updateDefinition = _fileRepository.GetCacheUpdateDefinition(fileDatabaseEntity);
            var success = await _fileRepository.Update(id, updateDefinition, cancellationToken);
            if (!success)
            {
                Log.Error("Failed to update file from cache to database: {Id}", id);
            }
            return success;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to update file from cache to database: {Id}", id);
            return false;
        }
    }
}
