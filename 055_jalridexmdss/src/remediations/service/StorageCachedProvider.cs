/*
 * Reads a storage record by id, first from the cache key "Storage-" plus the id and otherwise
 * through the event bus. On a miss, a StorageDbQueryEvent with a GetById query for that id and the
 * current tenant is published as an RPC, and the reply content is deserialized into NewStorage. No
 * credential processing is done, and the fetched record is not written back to the cache.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

internal sealed class StorageCachedProvider : IReadCachedProvider<NewStorage>
{
    public StorageCachedProvider(ICacheServiceFactory cacheServiceFactory, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _cacheServiceFactory = cacheServiceFactory;
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<NewStorage?> GetById(string id, CancellationToken cancellationToken)
    {
        // A new hash service is created from the factory on each call.
        var storageFromCache = await _cacheServiceFactory.CreateHashService().Get<NewStorage>("Storage-" + id, cancellationToken);
        if (storageFromCache != null)
        {
            return storageFromCache;
        }

        var eventToRequestScan = new StorageDbQueryEvent
        {
            DbQueryType = DbQueryType.GetById,
            Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest { StorageId = id }),
            TenantId = _eventBusTenantProvider.TenantId
        };
        var rpcResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(eventToRequestScan, cancellationToken);
        // Any result other than Success returns null without logging.
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            return null;
        }

        var result = JsonParser<NewStorage>.Deserialize(rpcResponse.Content);
        return result;

    }

    private readonly ICacheServiceFactory _cacheServiceFactory;
    private readonly IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
}
