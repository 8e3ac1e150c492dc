/*
 * Every ten minutes, with the semaphore enabled, publishes an event asking for all workflows'
 * supported technologies to be refreshed. MultiTenantJob calls DoJob once per tenant after
 * configuring the tenant provider. The event carries the tenant id read from the event-bus tenant
 * provider at publish time.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using Serilog;
using jalridex.mdcs.common;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class RefreshWorkflowsTechnologiesJob(
    IEventBusService eventBusService,
    IMediator mediator,
    ITenantProvider tenantProvider,
    IEventBusTenantProvider eventBusTenantProvider) : MultiTenantJob(mediator, tenantProvider), 
    IRefreshWorkflowsTechnologiesJob
{
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    // Run every 10m
    protected override TimeSpan RunInterval => TimeSpan.FromMinutes(10);

    protected override string JobName => nameof(RefreshWorkflowsTechnologiesJob);

    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // Publish failures are logged and swallowed, so one tenant's error does not stop the loop
        // over the remaining tenants. Cancellation still propagates.
        try
        {
            await _eventBusService.PublishRefreshAllWorkflowsSupportedTechnologiesEvent(new RefreshAllWorkflowsSupportedTechnologiesEvent
            {
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log.Error(ex, "Failed to execute {JobName}",
                JobName);
        }
    }
}
