/*
 * Supplies scan workflow snapshots from the hash cache. Lookup by snapshot id reads only the
 * cache. Lookup by scan id falls back to an event-bus RPC for the current tenant when the cache
 * misses. The RPC results are returned without being stored in the cache.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

internal sealed class ScanWorkflowSnapshotCachedProvider(
    ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService,
    IEventBusTenantProvider eventBusTenantProvider) : IScanWorkflowSnapshotCachedProvider
{
    private readonly ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory;
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    /// <summary>
    /// No RPC fallback here; whatever the cache returns for the snapshot key, including a miss, is
    /// passed straight back.
    /// </summary>
    public Task<ScanWorkflowSnapshotDto> GetById(string id, CancellationToken cancellationToken) =>
        _cacheServiceFactory.CreateHashService().Get<ScanWorkflowSnapshotDto>($"ScanWorkflowSnapshots-{id}", cancellationToken);

    public async Task<IEnumerable<ScanWorkflowSnapshotDto>?> GetByScanId(
        string scanId,
        CancellationToken cancellationToken)
    {
        var cache = _cacheServiceFactory.CreateHashService();
        // This per-scan key is separate from the per-snapshot key used by GetById.
        var key = $"ScanWorkflowSnapshots-scan-{scanId}";

        var cached = await cache.Get<IEnumerable<ScanWorkflowSnapshotDto>>(key, cancellationToken);
        if (cached != null)
            return cached;

        var rpcRequest = new GetScanWorkflowSnapshotsFromScanEvent
        {
            ScanId = scanId,
            TenantId = _eventBusTenantProvider.TenantId
        };

        var rpcResponse = await _eventBusService.PublishGetScanWorkflowSnapshotsFromScanEvent(rpcRequest, cancellationToken);
        // A failed result or a missing list becomes null. An empty list is returned as is, so
        // callers can tell "no snapshots" from "lookup failed".
        if (rpcResponse.Result != RpcResponse.ResultType.None || rpcResponse.ScanWorkflowSnapshots == null)
        {
            return null;
        }

        var snapshots = rpcResponse.ScanWorkflowSnapshots;
        return snapshots;
    }
}
