/*
 * Periodically finds real-time protection scans whose discovery state is still Discovering and
 * runs the shared discovery-completion check on each one. DoJob times the run, and Execute fetches
 * the scans over RPC and processes them one by one. Unlike the manual and collective job, it
 * filters on discovery state, not on scanning state.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.caching;
using jalridex.mdss.discovery;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class DetectFinishedRtpDiscoveryJob(
    ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService,
    IMediator mediator,
    ITenantProvider tenantProvider,
    IEventBusTenantProvider eventBusTenantProvider) : DetectFinishedDiscoveryBase(eventBusService, cacheServiceFactory, mediator, tenantProvider, eventBusTenantProvider), IDetectFinishedRtpDiscoveryJob
{
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(EnvironmentVariable.DiscoveryCompletedCheckSecondsTime);
    /// <summary>
    /// Using nameof keeps the job name tied to the class name.
    /// </summary>
    protected override string JobName => nameof(DetectFinishedRtpDiscoveryJob);
    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using (TimeMeasure.Start(GetJobTemplateLog()))
        {
            await Execute(cancellationToken);
        }
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        var response = await eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent()
        {
            Filter = new GetScanEventFilter()
            {
                ScanType = [ScanType.RealTimeProtection],
                DiscoveryState = [DiscoveryState.Discovering]
            },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = eventBusTenantProvider.TenantId
        }, cancellationToken);
        // A failed response or a null list ends this run after one error log.
        if (response.Result != RpcResponse.ResultType.Ok || response.Scans is null)
        {
            Log.Error("Failed to retrieve scans with type {ScanType} during DetectFinishedRtpDiscoveryJob.", ScanType.RealTimeProtection);
            return;
        }

        foreach (var scan in response.Scans)
        {
            try
            {
                // A failure on one scan is logged, and the remaining scans are still checked.
                await HandleScan(scan, cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                Log.Error(e, "Failed to finish job");
            }
        }
    }
}
