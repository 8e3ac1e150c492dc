/*
 * A write-through cache for file DTOs, kept in a hash cache under "Object-Content-{id}" keys.
 * Reads look in the cache, then the file repository, then the file-version repository, and cache
 * whatever they find. Updates load the DTO the same way, apply a mutation supplied by the caller,
 * and store the result. The flush methods then push the cached DTO to the database through
 * FlushObjectToDatabase, which tries the file table before the version table. One hash service,
 * built at construction, is shared by every call.
 */
namespace jalridex.mdss.discovery.service;

using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

public sealed class FileCachedProvider(IFileVersionRepository fileVersionRepository, IFileRepository fileRepository, ICacheServiceFactory cacheServiceFactory) 
    : IWriteThroughCachedProvider<FileDto>
{
    private readonly IFileRepository _fileRepository = fileRepository;
    private readonly IFileVersionRepository _fileVersionRepository = fileVersionRepository;
    /// <summary>
    /// A null factory throws here at construction, not at first use.
    /// </summary>
    private readonly ICacheHashService _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory))).CreateHashService();
    
    /// <summary>
    /// Only the cache entry is removed and the database is left alone, so the next GetById reloads
    /// from the repositories. A false result is logged as a warning and then returned.
    /// </summary>
    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        var result = await _cacheHashService.RemoveCacheItem($"Object-Content-{id}", cancellationToken);

        if (!result)
        {
            Log.Warning("Failed to remove scan in cache for key: {CacheKey}", $"Object-Content-{id}");
        }

        return result;
    }

    public async Task<FileDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var objectFile = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);

        if (objectFile != null)
        {
            return objectFile;
        }

        // On a cache miss the file table is searched first and the version table second; the first
        // hit is cached with object-content options, so later reads skip the database.
        objectFile = (await _fileRepository.GetById(id, cancellationToken)).ToFileNullable();

        if (objectFile != null)
        {
            await _cacheHashService.Set($"Object-Content-{id}", objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
            return objectFile;
        }

        objectFile = (await _fileVersionRepository.GetById(id, cancellationToken)).ToFileVersionNullable();

        if (objectFile != null)
        {
            await _cacheHashService.Set($"Object-Content-{id}", objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
        }

        // Null when neither the cache nor either repository has the id.
        return objectFile;
    }

    public async Task<bool> WriteToCache(string id, FileDto file, CancellationToken cancellationToken)
    {
        return await _cacheHashService.Set($"Object-Content-{id}", file, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }

    /// <summary>
    /// Uses the same lookup chain as GetById, but a DTO loaded from the database is cached only
    /// after updateAction has run, so the cache gets one write holding the mutated value. Returns
    /// false, and writes nothing, when the id is found nowhere.
    /// </summary>
    public async Task<bool> WriteToCache(string id, Action<FileDto> updateAction, CancellationToken cancellationToken)
    {
        var file = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);

        if (file == null)
        {
            file = (await _fileRepository.GetById(id, cancellationToken)).ToFileNullable();

            if (file == null)
            {
                file = (await _fileVersionRepository.GetById(id, cancellationToken)).ToFileVersionNullable();

                if (file == null)
                {
                    Log.Error("Unable to update file {Id} in cache. The file was not found.", id);
                    return false;
                }
            }
        }

        updateAction(file);

        return await _cacheHashService.Set($"Object-Content-{id}", file, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }

    /// <summary>
    /// Has no repository fallback: the DTO must already be in the cache, for example through
    /// WriteToCache, or the call fails with false.
    /// </summary>
    public async Task<bool> FlushToDatabaseAsync(string id, CancellationToken cancellationToken)
    {
        var file = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);

        if (file == null)
        {
            Log.Error("Unable to update file {Id} from cache to database. The file was not found in the cache.", id);
            return false;
        }

        return await FlushObjectToDatabase(id, file, cancellationToken);
    }

    public async Task<bool> WriteToCacheAndFlushAsync(string id, Action<FileDto> updateDefinition, CancellationToken cancellationToken)
    {
        var existingFile = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);

        if (existingFile == null)
        {
            existingFile = (await _fileRepository.GetById(id, cancellationToken)).ToFileNullable();

            if (existingFile == null)
            {
                existingFile = (await _fileVersionRepository.GetById(id, cancellationToken)).ToFileVersionNullable();

                if (existingFile == null)
                {
                    Log.Error("Unable to update file {Id} in cache. The file was not found.", id);
                    return false;
                }
            }
        }

        updateDefinition(existingFile);

        // The result of Set is ignored, so the return value reports only the database flush.
        await _cacheHashService.Set($"Object-Content-{id}", existingFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);

        return await FlushObjectToDatabase(id, existingFile, cancellationToken);
    }

    private async Task<bool> FlushObjectToDatabase(string id, FileDto objectFile, CancellationToken cancellationToken)
    {
        try
        {
            // The file table is tried first; if Update returns false, the version table is tried,
            // but only when the DTO is a FileVersionDto.
            var updated = await _fileRepository.Update(id, _fileRepository.GetCacheUpdateDefinition(objectFile.ToFileDb()), cancellationToken);

            if (updated)
            {
                return true;
            }

            if (objectFile is FileVersionDto fileVersionDto)
            {
                updated = await _fileVersionRepository.Update(id, _fileVersionRepository.GetCacheUpdateDefinition(fileVersionDto.ToFileVersionDb()), cancellationToken);
            }

            if (updated)
            {
                return true;
            }

            // Reached when a plain FileDto fails the file update, or when both updates fail for a
            // version.
            Log.Error("Failed to update file from cache to database: {Id}", id);

            return false;
        }
        catch (Exception exc) when (exc is not OperationCanceledException)
        {
            // The filter lets OperationCanceledException propagate; any other exception is logged
            // and reported as false.
            Log.Error(exc, "Failed to update file from cache to database: {Id}", id);
            return false;
        }
    }
}
