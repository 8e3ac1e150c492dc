/*
 * Serves scans through a cache-aside lookup keyed by "Scan-Content-" plus the scan id. On a cache
 * miss it falls back to the scan repository, writes the result into the cache with no expiration,
 * and returns it as a ScanDto. A missing scan returns null and caches nothing. InvalidateEntry
 * removes the same key, so the next read reloads from the repository.
 */
using System;
using System.Threading.Tasks;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal class ScanCachedProvider(
    ICacheServiceFactory cacheServiceFactory,
    IScanRepository scanRepository) : ICachedProvider<ScanDto>
{
    private readonly IScanRepository _scanRepository =
        scanRepository ?? throw new ArgumentNullException(nameof(scanRepository));

    public async Task<ScanDto> GetById(string id, System.Threading.CancellationToken cancellationToken)
    {
        var cacheHashService = cacheServiceFactory.CreateHashService();
        var cachedScan = await cacheHashService.Get<ScanDto>("Scan-Content-" + id, cancellationToken);
        if (cachedScan != null)
        {
            return cachedScan;
        }

        var scanProviderResponse = await _scanRepository.GetById(id, cancellationToken);
        if (scanProviderResponse == null)
        {
            return null;
        }

        // The cache write runs before the conversion below. A failed write is logged inside
        // TryUpdateCache and never stops the repository value from being returned.
        await TryUpdateCache(cacheHashService, scanProviderResponse, cancellationToken);

        return scanProviderResponse.ToScanDto();
    }

    public Task<System.Collections.Generic.IEnumerable<ScanDto>> GetByScanId(string scanId,
        System.Threading.CancellationToken cancellationToken)
    {
        // This provider does not offer lookup by scan id; every call throws.
        throw new NotSupportedException();
    }

    public async Task<bool> InvalidateEntry(string id, System.Threading.CancellationToken cancellationToken)
    {
        var isSuccess = await cacheServiceFactory.CreateHashService().RemoveCacheItem("Scan-Content-" + id,
            cancellationToken);
        // A failed removal is reported as false with a warning rather than as an exception.
        if (!isSuccess)
        {
            Log.Warning("Failed to remove scan in cache for key: {CacheKey}", ("Scan-Content-" + id));
            return false;
        }

        return true;
    }

    private static async Task TryUpdateCache(ICacheHashService cacheHashService,
        Scan scan,
        System.Threading.CancellationToken cancellationToken)
    {
        try
        {
            await cacheHashService.Set("Scan-Content-" + scan.Id,
                scan.ToScanDto(),
                new CacheOptions { ExpirationType = ExpirationType.None },
                cancellationToken);
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Error updating cache for key: {CacheKey}", ("Scan-Content-" + scan.Id));
        }
    }
}
