/*
 * Looks up a scan instance by id, first in the hash cache and, on a miss, through a request-reply
 * event on the event bus tagged with the current tenant. It only reads the cache: a value fetched
 * over the bus is returned without being stored.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanInstanceCachedProvider : IReadCachedProvider<ScanInstanceDto>
{
	private ICacheServiceFactory _cacheServiceFactory;
	private IEventBusService _eventBusService;
	private readonly IEventBusTenantProvider _eventBusTenantProvider;

	public ScanInstanceCachedProvider(ICacheServiceFactory cacheServiceFactory, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
	{
		_cacheServiceFactory = cacheServiceFactory;
		_eventBusService = eventBusService;
		// Construction fails at once if the tenant provider is null.
		_eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
	}

	public async Task<ScanInstanceDto?> GetById(string id, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		// Key example: id "42" is read from "ScanInstance-42".
		var cachedValue = await cacheHashService.Get<ScanInstanceDto>("ScanInstance-" + id, cancellationToken);

		if (cachedValue != null)
		{
			return cachedValue;
		}

		var scanInstanceRpcResponse = await _eventBusService.PublishGetSingleScanInstanceEvent(new GetSingleScanInstanceEvent
		{
			SingleScanInstanceFilter = new SingleScanInstanceFilter { ScanInstanceId = id }, TenantId = _eventBusTenantProvider.TenantId
		}, cancellationToken);
		// Any non-success result is returned as null instead of throwing, so callers see a failed
		// request and a cache miss with no reply in the same way.
		if (scanInstanceRpcResponse.Result != RpcResponse.ResultType.Success)
		{
			return null;
		}

		return scanInstanceRpcResponse.ScanInstance;
	}
}
