/*
 * Reads storages through a cache-aside path keyed "Storage-{id}". GetById returns a cached
 * NewStorage as is; otherwise it loads the row from the storage repository, converts it with ToDto
 * and writes the result back. Unlike the account provider, no credential processing is done.
 * InvalidateEntry removes the key so the next read reloads from the database.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Caching")]
internal sealed class StorageCachedProvider : ICachedProvider<NewStorage>
{
    private readonly IStorageRepository _storageRepository;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public StorageCachedProvider(IStorageRepository storageRepository, ICacheServiceFactory cacheServiceFactory)
    {
        _storageRepository = storageRepository;
        _cacheServiceFactory = cacheServiceFactory;
    }

    /// <summary>
    /// Returns false and logs the key when the cache reports that the removal failed; for id "s1"
    /// the key is "Storage-s1".
    /// </summary>
    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();

        bool isSuccess = await cacheHashService.RemoveCacheItem($"Storage-{id}", cancellationToken);

        if (!isSuccess)
        {
            // Log error here
            Serilog.Log.Error("Failed to remove storage in cache for key: {CacheKey}", $"Storage-{id}");
            return false;
        }
        return true;
    }

    public async Task<NewStorage?> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheHashService = _cacheServiceFactory.CreateHashService();
        
        var storageDtoCache = await cacheHashService.Get<NewStorage?>($"Storage-{id}", cancellationToken);

        if (storageDtoCache != null)
        { 
            return storageDtoCache;
        }
        
        // Fall back to the database if we can't obtain it from cache
        var result = await _storageRepository.GetById(id, cancellationToken);
        var storageDb = result.ToDto();
        
        // Nothing is cached for an id that yields no DTO, so a missing storage is looked up in the
        // database on every call.
        if (storageDb != null)
        {
            // Try to update cache
            await TryUpdateCache(cacheHashService, storageDb, cancellationToken);
        }

        return storageDb;
    }

    /// <summary>
    /// Writes the entry with ExpirationType.None. Exceptions from the cache are logged and dropped,
    /// so the database result is still returned.
    /// </summary>
    private static async Task TryUpdateCache(ICacheHashService cacheHashService, NewStorage storage, CancellationToken cancellationToken)
    {
        try
        {
            await cacheHashService.Set($"Storage-{storage.Id}", storage, new CacheOptions {ExpirationType = ExpirationType.None}, cancellationToken);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "Error updating cache for key: {CacheKey}", $"Storage-{storage.Id}");
        }
    }
}
