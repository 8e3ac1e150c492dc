/*
 * Checks one scan at a time to see whether its discovery has ended, and publishes a
 * discovery-completed event for the current tenant when it has. Subclasses fetch the candidate
 * scans and call HandleScan for each one. Every cache key is built from the scan id and execution
 * id. A cached finished state is used first. Otherwise completion is inferred when no cache keys
 * match the scan's prefix and no throttle flag exists.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal abstract class DetectFinishedDiscoveryBase(
    IEventBusService eventBusService,
    ICacheServiceFactory cacheServiceFactory,
    IMediator mediator,
    ITenantProvider tenantProvider,
    IEventBusTenantProvider eventBusTenantProvider) : MultiTenantJob(mediator, tenantProvider)
{
    private readonly ICacheHashService _cacheService = cacheServiceFactory.CreateHashService();

    protected async Task HandleScan(ScanDto scan, CancellationToken cancellationToken)
    {
        try
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The hash key and its field share one prefix. For scan id A and execution id B, the
            // field is "Scan-A-ExecutionId-B-MDSS-Cache-Discovery-Status". A non-null value is
            // forwarded as its integer.
            var resultRedis = await _cacheService.HashGet<DiscoveryRequestFinishedState?>(GetDiscoveryScanPattern(scan), GetDiscoveryScanPattern(scan) + "-MDSS-Cache-Discovery-Status", cancellationToken);
            if (resultRedis != null)
            {
                Log.Information("Discovery completed with error for scan {ScanId}", scan.Id);
                await eventBusService.PublishDiscoveryCompletedEvent(new DiscoveryCompletedEvent()
                {
                    StorageId = scan.StorageId,
                    ScanId = scan.Id,
                    DiscoveryFinishedState = (int)resultRedis,
                    TenantId = eventBusTenantProvider.TenantId,
                }, cancellationToken);
                // Returning here stops the pattern check below from publishing a second completed
                // event for the same scan.
                return;
            }

            var isItThrottled = await _cacheService.Get<bool?>("ScanId-" + scan.Id + "-Throttled", cancellationToken);
            // Both conditions must hold: no keys remain under the scan prefix, and no throttle
            // flag exists.
            if (!await _cacheService.AnyKeysByPattern(GetDiscoveryScanPattern(scan) ?? "", cancellationToken) &&
                isItThrottled == null)
            {
                Log.Information("Discovery completed for scan {ScanId}", scan.Id);
                await eventBusService.PublishDiscoveryCompletedEvent(new DiscoveryCompletedEvent()
                {
                    StorageId = scan.StorageId,
                    ScanId = scan.Id,
                    DiscoveryFinishedState = 6,
                    TenantId = eventBusTenantProvider.TenantId,
                }, cancellationToken);
            }
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Cancellation still propagates. Any other failure is only logged, so the caller's
            // loop continues with the next scan.
            Log.Error(e, "Failed to process scan; ScanId: {ScanId}", scan.Id);
        }
    }

    private static string GetDiscoveryScanPattern(ScanDto scan)
    {
        return "Scan-" + scan.Id + "-ExecutionId-" + scan.ExecutionId;
    }
}
