/*
 * Fetches storage records by id, first from the hash cache under "Storage-{id}" and, on a miss, by
 * sending a GetById storage query over the event bus for the current tenant. The request travels
 * as a JSON element built from GetStorageByIdRequest, and the reply's Content is parsed back into
 * NewStorage. Nothing fetched this way is written to the cache.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class StorageCachedProvider : IReadCachedProvider<NewStorage>
{
	private ICacheServiceFactory _cacheServiceFactory;
	private IEventBusService _eventBusService;
	private readonly IEventBusTenantProvider _eventBusTenantProvider;

	public StorageCachedProvider(ICacheServiceFactory cacheServiceFactory, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
	{
		_cacheServiceFactory = cacheServiceFactory;
		_eventBusService = eventBusService;
		_eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
	}

	public async Task<NewStorage?> GetById(string id, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		// Key example: id "s1" is read from "Storage-s1".
		var cachedValue = await cacheHashService.Get<NewStorage>("Storage-" + id, cancellationToken);

		if (cachedValue != null)
		{
			return cachedValue;
		}

		var storageDbResponse = await _eventBusService.PublishStorageDbQueryEvent(new StorageDbQueryEvent
		{
			DbQueryType = DbQueryType.GetById,
			Content = JsonParser<GetStorageByIdRequest>.SerializeToElement(new GetStorageByIdRequest(id)),
			TenantId = _eventBusTenantProvider.TenantId
		}, cancellationToken);
		// A non-success reply returns null before Content is parsed at all.
		if (storageDbResponse.Result != RpcResponse.ResultType.Success)
		{
			return null;
		}

		return JsonParser<NewStorage>.Deserialize(storageDbResponse.Content);
	}
}
