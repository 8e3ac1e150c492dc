/*
 * Every six hours, for the current tenant, asks for deletion of real-time protection scan history
 * older than the configured retention period. Execute reads the first retention configuration and
 * stops if it is missing or disabled. Otherwise it computes a cutoff date, fetches every real-time
 * protection scan over RPC, and publishes one delete event that lists all of them with that cutoff
 * and a system user. The job does no date filtering itself; each entry carries the cutoff instead.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class RtpHistoryRetentionJob(
    IRetentionConfigRepository retentionConfigRepository,
    IEventBusService eventBus,
    IMediator mediator,
    ITenantProvider tenantProvider,
    IEventBusTenantProvider eventBusTenantProvider) : MultiTenantJob(mediator, tenantProvider), IRtpHistoryRetentionJob
{
    protected override TimeSpan RunInterval => TimeSpan.FromHours(6);
    protected override string JobName => "RtpHistoryRetentionJob";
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
        var retentionConfig = await retentionConfigRepository.GetFirst(cancellationToken);
        // The != true test treats a missing configuration as disabled. After it, retentionConfig
        // is known to be non-null.
        if (retentionConfig?.RtpHistoryRetentionConfiguration.IsEnabled != true)
        {
            return;
        }

        // Example: with RetentionDays set to 30, the cutoff is the current UTC time minus thirty
        // days.
        var date = DateTime.UtcNow.Subtract(TimeSpan.FromDays(retentionConfig.RtpHistoryRetentionConfiguration.RetentionDays));

        var response = await eventBus.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent()
        {
            Filter =  new GetScanEventFilter
            {
               ScanType = [ScanType.RealTimeProtection]
            },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = eventBusTenantProvider.TenantId,
        }, cancellationToken);
        // A failed response ends the run, and the response message is logged.
        if (response.Result != RpcResponse.ResultType.Ok || response.Scans is null)
        {
            Log.Error("Failed to get scans for retention job; Error: {Error}", response.ResponseMessage);
            return;
        }

        try
        {
            // Every fetched scan goes into one event, with ForceDelete false. An empty scan list
            // still publishes an event holding an empty list.
            await eventBus.PublishDeleteRtpScanEvent(new DeleteRtpScanEvent
            {
                Scans = response.Scans.Select(o => new ScanDeleteInformation
                {
                    ScanId = o.Id,
                    DeleteHandling = new DeleteHandling
                    {
                        RetentionDateTime = date,
                        ScanType = o.ScanType,
                        ForceDelete = false
                    }
                }).ToList(),
                UserInfo = new UserInfo
                {
                    UserId = "System",
                    UserName = "System"
                },
                TenantId = eventBusTenantProvider.TenantId
            }, cancellationToken);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            Log.Error(e, "Failed to delete old files for scans");
        }
        // This line runs after the catch as well, so it is logged whether or not the delete event
        // was published.
        Log.Information("RealTime history retention job completed successfully");
    }
}
