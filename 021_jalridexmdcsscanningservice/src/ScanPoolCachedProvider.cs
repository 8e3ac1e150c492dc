/*
 * Serves scan pool DTOs through a read-through cache keyed "ScanPool-" plus the id. On a miss it
 * loads the pool, then every scan instance with that pool id, and converts each instance. It
 * stores the pool DTO, with the instance DTOs passed into the converter, without expiry. The
 * cached pool keeps those instance values as they were when it was built. Invalidating a
 * ScanInstance key leaves the pool entry untouched; only InvalidateEntry here with the pool id
 * removes it.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Serilog;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdcs.scanning.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Caching")]
internal sealed class ScanPoolCachedProvider : ICachedProvider<ScanPoolDto>
{
    private readonly IScanPoolRepository _scanPoolRepository;
    private readonly IScanInstanceRepository _scanInstanceRepository;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public ScanPoolCachedProvider(IScanPoolRepository scanPoolRepository, IScanInstanceRepository scanInstanceRepository, ICacheServiceFactory cacheServiceFactory)
    {
        _scanPoolRepository = scanPoolRepository;
        _scanInstanceRepository = scanInstanceRepository;
        _cacheServiceFactory = cacheServiceFactory;
    }

    public async Task<bool> InvalidateEntry(string id, CancellationToken cancellationToken)
    {
        // For example, id "7" gives "ScanPool-7", matching the key written in TryUpdateCache when
        // the DTO's Id is also "7".
        var cacheKey = "ScanPool-" + id;
        bool removed = await _cacheServiceFactory.CreateHashService().RemoveCacheItem(cacheKey, cancellationToken);
        // A false result is logged and passed back, not thrown.
        if (!removed)
        {
            Log.Error("Failed to remove Scan Pool in cache for key: {CacheKey}", cacheKey);
        }
        return removed;
    }

    public async Task<ScanPoolDto?> GetById(string id, CancellationToken cancellationToken)
    {
        ICacheHashService cacheHashService = _cacheServiceFactory.CreateHashService();
        var cacheKey = "ScanPool-" + id;

        // A hit returns the stored DTO, including its instance list, without querying either
        // repository.
        ScanPoolDto? cachedScanPool = await cacheHashService.Get<ScanPoolDto>(cacheKey, cancellationToken);
        if (cachedScanPool is not null)
        {
            return cachedScanPool;
        }

        ScanPool? scanPool = await _scanPoolRepository.GetById(id, cancellationToken);

        if (scanPool is null)
        {
            // An unknown pool returns early, so no instance query runs and nothing is cached.
            return null;
        }

        // The query uses the requested id, not the loaded pool's Id.
        IEnumerable<ScanInstance> scanInstances = await _scanInstanceRepository.GetAllByScanPoolId(id, cancellationToken);

        // Each instance goes through the same converter the instance provider uses.
        ScanPoolDto? scanPoolDto = ScanPoolConverter.ConvertToDto(scanPool, scanInstances.Select(i => ScanInstanceConverter.ConvertToDto(i)));
        if (scanPoolDto is not null)
        {
            // Skipped when the pool converter yields null; the null is returned uncached.
            await TryUpdateCache(cacheHashService, scanPoolDto, cancellationToken);
        }

        return scanPoolDto;
    }

    private static async Task TryUpdateCache(ICacheHashService cacheHashService, ScanPoolDto scanPool, CancellationToken cancellationToken)
    {
        var cacheKey = "ScanPool-" + scanPool.Id;
        try
        {
            await cacheHashService.Set(
                cacheKey,
                scanPool,
                new CacheOptions { ExpirationType = ExpirationType.NoExpiry },
                cancellationToken);
        }
        catch (Exception ex)
        {
            // Cache write errors are logged and swallowed so the freshly built DTO still reaches
            // the caller.
            Log.Error(ex, "Error updating cache for key: {CacheKey}", cacheKey);
        }
    }
}
