/*
 * Resolves a scan pool by id, first from the hash cache and, on a miss, through a request-reply
 * event on the event bus for the current tenant. Pools fetched over the bus are returned but not
 * written back to the cache.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanPoolCachedProvider : IReadCachedProvider<ScanPoolDto>
{
	private ICacheServiceFactory _cacheServiceFactory;
	private IEventBusService _eventBusService;
	private readonly IEventBusTenantProvider _eventBusTenantProvider;

	public ScanPoolCachedProvider(ICacheServiceFactory cacheServiceFactory, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
	{
		_cacheServiceFactory = cacheServiceFactory;
		_eventBusService = eventBusService;
		_eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
	}

	public async Task<ScanPoolDto?> GetById(string id, CancellationToken cancellationToken)
	{
		var cacheHashService = _cacheServiceFactory.CreateHashService();
		// Key example: id "7" looks up "ScanPool-7".
		var cachedValue = await cacheHashService.Get<ScanPoolDto>("ScanPool-" + id, cancellationToken);

		if (cachedValue != null)
		{
			return cachedValue;
		}

		// TenantId is read from the tenant provider on every call, not once at construction.
		var scanPoolRpcResponse = await _eventBusService.PublishGetSingleScanPoolEvent(new GetSingleScanPoolEvent
		{
			SingleScanPoolFilter = new SingleScanPoolFilter { ScanPoolId = id }, TenantId = _eventBusTenantProvider.TenantId
		}, cancellationToken);
		// Any result other than Success yields null rather than an exception.
		if (scanPoolRpcResponse.Result != RpcResponse.ResultType.Success)
		{
			return null;
		}

		return scanPoolRpcResponse.ScanPool;
	}
}
