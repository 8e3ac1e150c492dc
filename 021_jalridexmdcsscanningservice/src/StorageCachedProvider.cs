/*
 * Reads a storage definition by id cache-first under the hash key "Storage-{id}". On a miss, it
 * sends a GetById database-query RPC over the event bus for the current tenant. The request object
 * is carried as a serialized JSON element. A successful reply's Content is deserialized into
 * NewStorage.
 */
using jalridex.mdss.remediations;
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

internal sealed class StorageCachedProvider : IReadCachedProvider<NewStorage>
{
    private ICacheServiceFactory _cacheServiceFactory;
    private IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    public StorageCachedProvider(ICacheServiceFactory cacheServiceFactory
        , IEventBusService eventBusService
        , IEventBusTenantProvider eventBusTenantProvider)
    {
        _cacheServiceFactory = cacheServiceFactory;
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }

    public async Task<NewStorage?> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheService = _cacheServiceFactory.CreateHashService();
        // A cache hit is returned as stored, with no RPC made.
        var storageCache = await cacheService.Get<NewStorage>($"Storage-{id}", cancellationToken);
        if (storageCache is not null)
        {
            return storageCache;
        }

        // invoke Scanning Service by EventBus
        var getStorageByIdResult = await _eventBusService
            .PublishStorageDbQueryRpcEvent(new()
            {
                DbQueryType = DbQueryType.GetById,
                Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest { StorageId = id }),
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);

        // Any non-success result returns null, and unlike the scan and workflow lookups nothing is
        // logged.
        if (getStorageByIdResult.Result != RpcResponse.ResultType.Success)
        {
            return null;
        }
        // The deserialized storage is returned directly and is not stored in the cache by this
        // method.
        return JsonParser<NewStorage>.Deserialize(getStorageByIdResult.Content);
    }
}
