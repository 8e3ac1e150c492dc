/*
 * Reads a scan by id cache-first. It looks in the hash cache under "Scan-Content-{id}". On a miss,
 * it asks the scanning service through an event-bus RPC filtered to that one id and tagged with
 * the current tenant. A failed reply, or one without a Scans list, is logged and yields null.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.scanning.service;

internal sealed class ScanCachedProvider : IReadCachedProvider<ScanDto>
{
    private IEventBusService _scanningServiceEventBusService;
    private ICacheServiceFactory _scanningServiceCacheServiceFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    public ScanCachedProvider(IEventBusService scanningServiceEventBusService
        , ICacheServiceFactory scanningServiceCacheServiceFactory
        , IEventBusTenantProvider eventBusTenantProvider)
    {
        _scanningServiceEventBusService = scanningServiceEventBusService;
        _scanningServiceCacheServiceFactory = scanningServiceCacheServiceFactory;
        // Only the tenant provider is null-checked; the cache factory and event bus are stored as
        // passed. The tenant id itself is read on each miss, not here.
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }
    public async Task<ScanDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheHashTable = _scanningServiceCacheServiceFactory.CreateHashService();
        var scanCache = await cacheHashTable.Get<ScanDto>($"Scan-Content-{id}", cancellationToken);

        if (scanCache is not null)
        {
            return scanCache;
        }
        else
        {
            // send get scan event to Scanning Service using IEventBusService
            var getScanResult = await _scanningServiceEventBusService.PublishGetScanRpcEvent(new GetScanEvent
            {
                Filter = new GetScanEventFilter
                {
                    ScanId = [id]
                },
                QueryToCall = GetScanQueryToCall.GetById,
                TenantId = _eventBusTenantProvider.TenantId,
            }, cancellationToken);

            // A successful reply with an empty Scans list passes this check, so FirstOrDefault
            // below returns null and nothing is logged.
            if (getScanResult.Scans is null || getScanResult.Result != RpcResponse.ResultType.Success)
            {
                Log.Error("Scan with id {ScanId} not found in scanning service", id);
                return null;
            }
            // The fetched scan is returned without being written to the cache, so a later miss for
            // the same id calls the service again.
            scanCache = getScanResult.Scans.FirstOrDefault();
        }

        return scanCache;
    }
}
