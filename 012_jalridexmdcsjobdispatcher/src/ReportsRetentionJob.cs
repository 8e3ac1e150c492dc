/*
 * Every six hours, per tenant, removes finished instant and scheduled scans that are older than
 * the configured report retention period. It reads the retention config, asks for scans finished
 * before the cutoff through an RPC event, then publishes a single delete event for all of them on
 * behalf of a System user. A failed RPC lookup and a failed delete publish are logged rather than
 * thrown, so the tenant loop in MultiTenantJob goes on to the next tenant.
 */
using MediatR;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.core.infrastructure;
using Serilog;
using jalridex.mdcs.common;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class ReportsRetentionJob : MultiTenantJob, IReportsRetentionJob
{
    private readonly IRetentionConfigRepository _retentionConfigRepository;
    private readonly IEventBusService _eventBus;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public ReportsRetentionJob(
        IRetentionConfigRepository retentionConfigRepository,
        IEventBusService eventBus,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider 
    ) : base(mediator, tenantProvider)
    {
        _retentionConfigRepository = retentionConfigRepository;
        _eventBus = eventBus;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    protected override TimeSpan RunInterval => TimeSpan.FromHours(6);

    protected override string JobName => nameof(ReportsRetentionJob);

    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        var retentionConfig = await _retentionConfigRepository.GetFirst(cancellationToken);
        // A missing config row or a disabled setting disables deletion entirely.
        if (retentionConfig?.ReportRetentionConfiguration.IsEnabled != true)
            return;

        // The cutoff computed below is truncated to midnight UTC. Example: with RetentionDays 30
        // at 10:00 UTC on day D, AddDays gives 10:00 on day D-30, and .Date turns it into 00:00 on
        // day D-30. With RetentionDays 0 the cutoff is midnight of the current day.
        Log.Information("Starting cleanup of scans older than {HistoricalDays} days",
            retentionConfig.ReportRetentionConfiguration.RetentionDays);

        // Calculate the cutoff date (current date - retention days)
        var retentionDate = DateTime.UtcNow.AddDays(-retentionConfig.ReportRetentionConfiguration.RetentionDays).Date;

        // Get scans that finished before the retention date
        var olderScans = await _eventBus.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent
        {
            Filter = new GetScanEventFilter
            {
                ScanType = [ScanType.Instant, ScanType.Scheduled],
                ScanFinish = new ScanDateFilter { EndDate = retentionDate }
            },
            QueryToCall = GetScanQueryToCall.GetByEventFilter,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
        // A non-success result or a null scan list ends this tenant's run without deleting
        // anything. An empty list still goes on to publish a delete event with no scans.
        if (olderScans.Result != RpcResponse.ResultType.Success || olderScans.Scans is null)
        {
            Log.Error("Failed to get scans for retention job; Error: {Error}", olderScans.ResponseMessage);
            return;
        }

        await DeleteOldScans(olderScans.Scans, retentionDate, cancellationToken);
    }

    /// <summary>
    /// Puts every scan into one DeleteScanEvent. Each entry gets the same retention date, its own
    /// scan type and ForceDelete set to false.
    /// </summary>
    private async Task DeleteOldScans(IEnumerable<ScanDto> olderScans, 
        DateTime retentionDate, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // The Select is copied into a new List before publishing, so the event holds a fixed
            // set of scan ids.
            await _eventBus.PublishDeleteScanEvent(new DeleteScanEvent
            {
                UserInfo = new UserInfo
                {
                    UserId = "System",
                    UserName = "System"
                },
                Scans = new List<ScanDeleteInformation>(olderScans.Select(o => new ScanDeleteInformation
                {
                    ScanId = o.Id,
                    DeleteHandling = new DeleteHandling
                    {
                        RetentionDateTime = retentionDate,
                        ScanType = o.ScanType,
                        ForceDelete = false
                    }
                })),
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Publish failures are logged and swallowed so the next tenant still runs.
            // Cancellation is let through by the filter.
            Log.Error(ex, "Failed to delete old scans");
        }
    }
}
