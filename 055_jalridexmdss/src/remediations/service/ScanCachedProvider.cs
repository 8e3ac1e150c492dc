/*
 * Reads a scan by id from the cache key "Scan-Content-" plus the id, and on a miss asks for it
 * over the event bus. The fallback publishes a GetScan RPC filtered to that one id and tagged with
 * the current tenant. A reply without a scan list or without Success is logged as an error and
 * gives null; otherwise the first scan in the list is returned, and it is not written to the
 * cache.
 */
using jalridex.mdss.core.events;
using Serilog;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

public sealed class ScanCachedProvider : IReadCachedProvider<ScanDto>
{
    private readonly IEventBusService _remediationServiceEventBusService;
    private readonly ICacheServiceFactory _remediationServiceCacheServiceFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public ScanCachedProvider(IEventBusService remediationServiceEventBusService,
        ICacheServiceFactory remediationServiceCacheServiceFactory,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _remediationServiceEventBusService = remediationServiceEventBusService;
        _remediationServiceCacheServiceFactory = remediationServiceCacheServiceFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<ScanDto?> GetById(string id, CancellationToken cancellationToken)
    {
        // A new hash service is created from the factory on each call.
        var scanFromCache = await _remediationServiceCacheServiceFactory.CreateHashService().Get<ScanDto>("Scan-Content-" + id, cancellationToken);
        if (scanFromCache != null)
        {
            return scanFromCache;
        }
        // send event
        var eventToRequestScan = new GetScanEvent()
        {
            Filter = new GetScanEventFilter
            {
                ScanId = [id]
            },
            QueryToCall = GetScanQueryToCall.GetById,
            TenantId = _eventBusTenantProvider.TenantId
        };
        var rpcResponse =
            await _remediationServiceEventBusService.PublishGetScanRpcEvent(eventToRequestScan, cancellationToken);
        // The list is checked for null before the result, so FirstOrDefault below always has a
        // list to read.
        if (rpcResponse.Scans is null || rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            Log.Error("Scan with id {ScanId} not found in remediation service", id);
            return null;
        }

        // An empty list from a successful reply gives null here without logging.
        scanFromCache = rpcResponse.Scans.FirstOrDefault();
        return scanFromCache;
    }
}
