/*
 * Resolves a storage by id, trying the hash cache first. On a miss it issues a GetById database
 * query as an RPC event with a JSON request body and deserializes the response content. The
 * fetched storage is not cached here.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

internal sealed class StorageCachedProvider(
    ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService,
    IEventBusTenantProvider eventBusTenantProvider) : IReadCachedProvider<NewStorage>
{
    private readonly ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory;
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    public async Task<NewStorage?> GetById(string id, CancellationToken cancellationToken)
    {
        var cache = _cacheServiceFactory.CreateHashService();
        var key = $"Storage-{id}";

        var cacheStorage = await cache.Get<NewStorage>(key, cancellationToken);
        if (cacheStorage != null)
            return cacheStorage;

        // The request is serialized into a JSON element because the event carries a generic query
        // type plus untyped content.
        var request = new StorageDbQueryEvent
        {
            DbQueryType = DbQueryType.GetById,
            Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest(id)),
            TenantId = _eventBusTenantProvider.TenantId
        };

        var response = await _eventBusService.PublishStorageDbQueryRpcEvent(request, cancellationToken);
        // Any non-None result yields null before Content is parsed.
        if (response.Result != RpcResponse.ResultType.None)
        {
            return null;
        }

        var storage = JsonParser<NewStorage>.Deserialize(response.Content);

        return storage;
    }
}
