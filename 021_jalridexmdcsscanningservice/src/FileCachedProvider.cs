/*
 * Keeps file records in a hash cache under the key "Object-Content-{id}" and falls back to two
 * repositories when the cache has no entry. Reads try the cache first, then the file repository,
 * then the file-version repository, and cache whatever they find. Updates apply a caller's action
 * to the cached or loaded record and write it back to the cache. The flush methods then push that
 * record to the database: the file table is tried first, and the file-version table only when the
 * record is a FileVersionDto.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdcs.scanning.service;

public sealed class FileCachedProvider : IWriteThroughCachedProvider<FileDto>
{
    private readonly IFileRepository _fileRepository;
    private readonly IFileVersionRepository _fileVersionRepository;
    private readonly ICacheHashService _cacheHashService;

    public FileCachedProvider(
        IFileRepository fileRepository,
        IFileVersionRepository fileVersionRepository,
        ICacheServiceFactory cacheServiceFactory)
    {
        _fileRepository = fileRepository ?? throw new ArgumentNullException(nameof(fileRepository));
        _fileVersionRepository = fileVersionRepository ?? throw new ArgumentNullException(nameof(fileVersionRepository));
        if (cacheServiceFactory == null)
            throw new ArgumentNullException(nameof(cacheServiceFactory));
        // The hash service is created once per provider, and every method uses it with the same
        // key format.
        _cacheHashService = cacheServiceFactory.CreateHashService();
    }

    /// <summary>
    /// Touches only the cache, never the database; a failed removal is logged and returned as
    /// false.
    /// </summary>
    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        if (!await _cacheHashService.RemoveCacheItem($"Object-Content-{id}", cancellationToken))
        {
            Log.Warning("Failed to remove scan in cache for key: {CacheKey}", $"Object-Content-{id}");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null only when the cache and both repositories all lack the id, so the file
    /// repository wins when an id exists in both.
    /// </summary>
    public async Task<FileDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var objectFile = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);

        if (objectFile is not null)
            return objectFile;

        objectFile = (await _fileRepository.GetById(id, cancellationToken)).ToFileNullable();
        if (objectFile is not null)
        {
            // The result of Set is ignored, so the loaded record is returned even when caching it
            // fails.
            await _cacheHashService.Set($"Object-Content-{id}", objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
            return objectFile;
        }

        objectFile = (await _fileVersionRepository.GetById(id, cancellationToken)).ToFileVersionNullable();
        if (objectFile is not null)
        {
            await _cacheHashService.Set($"Object-Content-{id}", objectFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
        }

        return objectFile;
    }

    /// <summary>
    /// Overwrites the cache entry without reading the database and returns whatever Set reports.
    /// </summary>
    public async Task<bool> WriteToCache(string id, FileDto file, CancellationToken cancellationToken)
    {
        return await _cacheHashService.Set($"Object-Content-{id}", file, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }

    /// <summary>
    /// Loads the record through the same chain as GetById, but a loaded record is only cached after
    /// updateAction has changed it, in one Set.
    /// </summary>
    public async Task<bool> WriteToCache(string id, Action<FileDto> updateAction, CancellationToken cancellationToken)
    {
        var file = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);
        if (file is null)
        {
            file = (await _fileRepository.GetById(id, cancellationToken)).ToFileNullable();
            if (file is null)
            {
                file = (await _fileVersionRepository.GetById(id, cancellationToken)).ToFileVersionNullable();
                if (file is null)
                {
                    Log.Error("Unable to update file {Id} in cache. The file was not found.", id);
                    return false;
                }
            }
        }

        // The action mutates the instance in place; if it throws, the exception propagates and the
        // cache is left as it was.
        updateAction(file);

        return await _cacheHashService.Set($"Object-Content-{id}", file, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);
    }

    /// <summary>
    /// Flushes only the cached copy, so an entry that is missing (for example after
    /// InvalidateEntry) gives false and leaves the database unchanged.
    /// </summary>
    public async Task<bool> FlushToDatabaseAsync(string id, CancellationToken cancellationToken)
    {
        var objectFile = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);
        if (objectFile is null)
        {
            Log.Error("Unable to update file {Id} from cache to database. The file was not found in the cache.", id);
            return false;
        }

        return await FlushObjectToDatabase(id, objectFile, cancellationToken);
    }

    /// <summary>
    /// The cache Set result is ignored here, so the database flush still runs even when writing the
    /// updated record to the cache failed.
    /// </summary>
    public async Task<bool> WriteToCacheAndFlushAsync(string id, Action<FileDto> updateDefinition, CancellationToken cancellationToken)
    {
        var existingFile = await _cacheHashService.Get<FileDto>($"Object-Content-{id}", cancellationToken);

        if (existingFile is null)
        {
            existingFile = (await _fileRepository.GetById(id, cancellationToken)).ToFileNullable();

            if (existingFile is null)
            {
                existingFile = (await _fileVersionRepository.GetById(id, cancellationToken)).ToFileVersionNullable();
                if (existingFile is null)
                {
                    Log.Error("Unable to update file {Id} in cache. The file was not found.", id);
                    return false;
                }
            }
        }

        updateDefinition(existingFile);

        await _cacheHashService.Set($"Object-Content-{id}", existingFile, CacheOptionsHelper.GetObjectContentCacheOptions(), cancellationToken);

        return await FlushObjectToDatabase(id, existingFile, cancellationToken);
    }

    /// <summary>
    /// Tries the file repository first with an update definition built from the database form. The
    /// version repository is tried only when that update reports false and the record is a
    /// FileVersionDto, so any other record that fails the first update goes straight to the error
    /// log.
    /// </summary>
    private async Task<bool> FlushObjectToDatabase(string id, FileDto objectFile, CancellationToken cancellationToken)
    {
        try
        {
            var updated = await _fileRepository.Update(id, _fileRepository.GetCacheUpdateDefinition(objectFile.ToFileDb()), cancellationToken);

            if (updated)
            {
                return true;
            }

            if (objectFile is FileVersionDto fileVersion)
            {
                updated = await _fileVersionRepository.Update(id, _fileVersionRepository.GetCacheUpdateDefinition(fileVersion.ToFileVersionDb()), cancellationToken);
            }

            if (updated)
            {
                return true;
            }

            Log.Error("Failed to update file from cache to database: {Id}", id);
            return false;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is excluded from the filter, so it still reaches the caller, while any
            // other repository error becomes a logged false.
            Log.Error(ex, "Failed to update file from cache to database: {Id}", id);
            return false;
        }
    }
}
