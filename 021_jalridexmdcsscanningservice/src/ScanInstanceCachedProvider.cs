/*
 * Serves scan instance DTOs through a read-through cache held in a hash cache service. GetById
 * first reads the key "ScanInstance-" plus the id. On a miss it loads the entity from the
 * repository, converts it, and stores the DTO with no expiry. InvalidateEntry deletes the same
 * key, so it is how an entry drops out after the stored data changes.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Caching")]
internal sealed class ScanInstanceCachedProvider : ICachedProvider<ScanInstanceDto>
{
    private readonly IScanInstanceRepository _scanInstanceRepository;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public ScanInstanceCachedProvider(IScanInstanceRepository scanInstanceRepository, ICacheServiceFactory cacheServiceFactory)
    {
        _scanInstanceRepository = scanInstanceRepository;
        _cacheServiceFactory = cacheServiceFactory;
    }

    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        // The key must match the one GetById and TryUpdateCache build, for example id "42" gives
        // "ScanInstance-42"; otherwise nothing is removed.
        var cacheKey = "ScanInstance-" + id;
        // A false result, such as when no entry exists under the key, is logged and returned
        // rather than thrown.
        bool removed = await _cacheServiceFactory.CreateHashService().RemoveCacheItem(cacheKey, cancellationToken);
        if (!removed)
        {
            Log.Error("Failed to remove Scan Instance in cache for key: {CacheKey}", cacheKey);
        }
        return removed;
    }

    public async Task<ScanInstanceDto?> GetById(string id, CancellationToken cancellationToken)
    {
        ICacheHashService cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = "ScanInstance-" + id;

        // A failure while reading the cache is not caught here and reaches the caller.
        ScanInstanceDto? cachedScanInstance = await cacheHashService.Get<ScanInstanceDto>(cacheKey, cancellationToken);
        if (cachedScanInstance is not null)
        {
            return cachedScanInstance;
        }

        ScanInstance? scanInstance = await _scanInstanceRepository.GetById(id, cancellationToken);

        if (scanInstance is null)
        {
            // Missing entities are not cached, so each lookup of an unknown id goes to the
            // repository again.
            return null;
        }

        ScanInstanceDto? scanInstanceDto = ScanInstanceConverter.ConvertToDto(scanInstance);
        if (scanInstanceDto is not null)
        {
            // Skipped when conversion yields null, and the null is returned uncached.
            await TryUpdateCache(cacheHashService, scanInstanceDto, cancellationToken);
        }

        return scanInstanceDto;
    }

    private static async Task TryUpdateCache(ICacheHashService cacheHashService, ScanInstanceDto scanInstance, CancellationToken cancellationToken)
    {
        // The key comes from the DTO's Id rather than the requested id, so a later GetById finds
        // the entry only under that Id.
        var cacheKey = "ScanInstance-" + scanInstance.Id;
        try
        {
            await cacheHashService.Set(
                cacheKey,
                scanInstance,
                new CacheOptions { ExpirationType = ExpirationType.NoExpiry },
                cancellationToken);
        }
        catch (Exception ex)
        {
            // Write failures are logged and swallowed, so the caller still gets the DTO loaded
            // from the repository.
            Log.Error(ex, "Error updating cache for key: {CacheKey}", cacheKey);
        }
    }
}
