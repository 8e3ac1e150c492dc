/*
 * Resolves a scan by id by reading the hash cache first and, on a miss, sending a get-by-id RPC
 * over the event bus for the current tenant. The RPC result is returned to the caller without
 * being written to the cache here.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.discovery.service;

public sealed class ScanCachedProvider(
    IEventBusService eventBusService,
    ICacheServiceFactory cacheServiceFactory,
    IEventBusTenantProvider eventBusTenantProvider) : IReadCachedProvider<ScanDto>
{
    private IEventBusService _eventBusService = eventBusService;
    private ICacheServiceFactory _cacheServiceFactory  = cacheServiceFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    public async Task<ScanDto?> GetById(string id, CancellationToken cancellationToken)
    {
        // The cache key embeds the scan id, and any non-null cached value short-circuits the RPC.
        var isCached = await _cacheServiceFactory
            .CreateHashService().Get<ScanDto>($"Scan-Content-{id}", cancellationToken);

        if (isCached is not null)
        {
            return isCached;
        }

        var scanRequest = new GetScanEvent
        {
            Filter = new GetScanEventFilter { ScanId = [id] },
            QueryToCall = GetScanQueryToCall.GetById,
            TenantId = _eventBusTenantProvider.TenantId
        };

        var scanResponse = await _eventBusService.PublishGetScanRpcEvent(scanRequest, cancellationToken);
        // Any result other than None, or a null list, is logged and mapped to null.
        if (scanResponse.Result != RpcResponse.ResultType.None || scanResponse.Scans is null)
        {
            Log.Error("Scan with id {ScanId} not found", id);
            return null;
        }

        // An empty scan list also yields null through FirstOrDefault.
        var scan = scanResponse.Scans.FirstOrDefault();

        return scan;
    }
}
