/*
 * Recomputes remediation statistics for the workflow snapshots of completed scans, both on a
 * ten-second schedule and on demand for a single scan. A scheduled run enumerates every storage
 * through an RPC, then fetches each storage's completed scans. For each scan it fetches the
 * workflow snapshots, lets the statistics generator build remediation projections for the
 * snapshots that still need them, and publishes those projections in an update event. Every RPC
 * and event carries the event bus tenant id. Run time feeds back into the schedule: runs longer
 * than five, thirty or sixty seconds call AdjustTimerInterval with a value scaled from the elapsed
 * time.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdcs.statistics;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Represents a job for generating workflow statistics within the MultiTenantJob framework.
/// Responsible for updating statistics and managing workflows based on scan data.
/// </summary>
internal sealed class WorkflowStatisticsJob : MultiTenantJob, IWorkflowStatisticsJob
{
    private IEventBusService _eventBusService;
    private IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IStatisticsGenerator _statisticsGenerator;
    /// <summary>
    /// Held through its read interface even though the constructor receives the write-through
    /// provider; only GetById is called on it.
    /// </summary>
    private readonly IReadCachedProvider<ScanDto> _scanCachedProvider;
    /// <summary>
    /// Elapsed-second limits for the debounce, checked from the largest down, so one run matches at
    /// most one band.
    /// </summary>
    private const int Threshold3 = 60;
    private const int Threshold2 = 30;
    private const int Threshold1 = 5;

    public WorkflowStatisticsJob(IStatisticsGenerator statisticsGenerator, IEventBusService eventBusService, IWriteThroughCachedProvider<ScanDto> scanCachedProvider, IMediator mediator, ITenantProvider tenantProvider, IEventBusTenantProvider eventBusTenantProvider) : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
        _statisticsGenerator = statisticsGenerator;
        _scanCachedProvider = scanCachedProvider;
    }

    /// <summary>
    /// The base interval between runs; slow runs call AdjustTimerInterval afterwards.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds(10);
    protected override string JobName => nameof(WorkflowStatisticsJob);
    protected override bool UseSemaphore => true;
    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // Debouncing: If scan statistics take too long, we will increase the RunInterval.
        await TimeMeasure.Measure(GetJobTemplateLog(), async () =>
        {
            await Execute(cancellationToken);
        }, Serilog.Events.LogEventLevel.Information, span =>
        {
            // Example with DebounceJobsTimeSeconds at 10: a 75.4 s run passes 75 * 10 = 750, a
            // 45.8 s run passes 45 * 5 = 225, a 12.3 s run passes 12 * 2 = 24, and a 4 s run
            // adjusts nothing. The cast truncates only TotalSeconds before multiplying, and the
            // divisions are integer, so a setting below 5 makes the lowest band pass 0.
            if (span.TotalSeconds > Threshold3)
            {
                Log.Warning("WorkflowStatisticsJob took longer than expected: {ElapsedSeconds}", span.TotalSeconds);
                AdjustTimerInterval((int)span.TotalSeconds * EnvironmentVariable.DebounceJobsTimeSeconds);
            }
            else if (span.TotalSeconds > Threshold2)
            {
                Log.Warning("WorkflowStatisticsJob took longer than expected: {ElapsedSeconds}", span.TotalSeconds);
                AdjustTimerInterval((int)span.TotalSeconds * (EnvironmentVariable.DebounceJobsTimeSeconds / 2));
            }
            else if (span.TotalSeconds > Threshold1)
            {
                Log.Warning("WorkflowStatisticsJob took longer than expected: {ElapsedSeconds}", span.TotalSeconds);
                AdjustTimerInterval((int)span.TotalSeconds * (EnvironmentVariable.DebounceJobsTimeSeconds / 5));
            }
        });
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Without the storage list there is nothing to iterate, so a failed RPC only logs and ends
        // the run.
        var getAllStoragesResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(new StorageDbQueryEvent{DbQueryType = StorageDbQueryType.EnumerateAll, TenantId = _eventBusTenantProvider.TenantId}, cancellationToken);
        if (getAllStoragesResponse.Result != RpcResponse.ResultType.Ok)
        {
            Log.Error("Failed to retrieve all storages while executing workflow statistics job.");
            return;
        } 

        // ListContent holds the serialized storages; a null deserialization result ends the run
        // the same way as a failed RPC.
        var storages = JsonParser<NewStorage>.DeserializeCollection(getAllStoragesResponse.ListContent);
        if (storages == null)
        {
            Log.Error("Failed to deserialize all storages while executing workflow statistics job.");
            return;
        }
        
        foreach (var storage in storages)
        {
            // Checked once per storage, so cancellation stops the run between storages. The catch
            // below lets OperationCanceledException through.
            cancellationToken.ThrowIfCancellationRequested();
            
            try
            {
                // Requests only the Completed scans of this storage, selected by event filter,
                // through the paginated scan RPC.
                var response = await _eventBusService.PublishGetAllPaginatedScansRpcEvent( new GetScanEvent
                {
                    Filter = new GetScanEventFilter
                    {
                        StorageId = storage.Id,
                        ScanningState = [ScanningState.Completed]
                    },
                    QueryToCall = GetScanQueryToCall.GetByEventFilter,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);
                
                // A failed response or a null scan list skips only this storage; the remaining
                // storages are still processed.
                if (response.Result != RpcResponse.ResultType.Ok || response.Scans == null)
                {
                    Log.Error("Failed to retrieve scans for storage with ID {StorageId}", storage.Id);
                    continue;
                }
                
                cancellationToken.ThrowIfCancellationRequested();
                
                // Scans are handled one at a time. GenerateWorkflowStatisticsJob logs its own
                // failures, so one bad scan does not end this loop.
                foreach (var scanDto in response.Scans)
                {
                    await GenerateWorkflowStatisticsJob(scanDto, cancellationToken);
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // The storage's log template is concatenated into the message, and its data
                // objects fill the template's placeholders.
                var templateLog = storage.GetLogInfo();
                var msg = "Unable to generate statistics for storage " + templateLog.Template;
        
                Log.Error(ex, msg, templateLog.DataObjects);
            }
        }
    }

    /// <summary>
    /// Recomputes statistics for one scan on request, outside the schedule, timed under the job's
    /// log template. It does nothing when the cached provider has no scan with that id or when the
    /// snapshot RPC fails.
    /// </summary>
    public async Task GenerateWorkflowRemediationsStatisticsOnDemand(string scanId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        await TimeMeasure.Measure(GetJobTemplateLog(), async () =>
        {
            var scan = await _scanCachedProvider.GetById(scanId, cancellationToken);
            if(scan == null)
                return;
            
            var getWorkflowSnapShotRpcResponse = await _eventBusService.PublishRpc<GetScanWorkflowSnapshotsFromScanEvent, GetScanWorkflowSnapshotsFromScanRpcResponse>(new GetScanWorkflowSnapshotsFromScanEvent { ScanId = scan.Id, TenantId = _eventBusTenantProvider.TenantId }, cancellationToken);
            if (getWorkflowSnapShotRpcResponse.Result != RpcResponse.ResultType.Ok)
                return;
            
            // Unlike the scheduled path, every snapshot goes to the generator, including ones
            // already calculated.
            var remediationsStatisticsProjections = await _statisticsGenerator.GenerateRemediationsStatisticsOnDemand(getWorkflowSnapShotRpcResponse.ScanWorkflowSnapshots, scan, cancellationToken);
            await _eventBusService.PublishUpdateWorkflowSnapShotsRemediationsStatisticsEvent(new UpdateWorkflowSnapShotsRemediationsStatisticsEvent { RemediationsStatisticsProjections = remediationsStatisticsProjections, TenantId = _eventBusTenantProvider.TenantId}, cancellationToken);
        });
    }

    /// <summary>
    /// Builds and publishes remediation statistics for one scan during a scheduled run, timing the
    /// work under a per-scan log template.
    /// </summary>
    private async Task GenerateWorkflowStatisticsJob(ScanDto scan, CancellationToken cancellationToken = default)
    {
        // This check sits outside the try, so cancellation here reaches Execute and ends the run.
        cancellationToken.ThrowIfCancellationRequested();
        
        try
        {
            var workflowSnapShotRpcResponse = await _eventBusService.PublishRpc<GetScanWorkflowSnapshotsFromScanEvent, GetScanWorkflowSnapshotsFromScanRpcResponse>(new GetScanWorkflowSnapshotsFromScanEvent { ScanId = scan.Id, TenantId = _eventBusTenantProvider.TenantId}, cancellationToken);    
            // A failed RPC or a null snapshot list skips the scan without logging.
            if (workflowSnapShotRpcResponse.Result != RpcResponse.ResultType.Ok || workflowSnapShotRpcResponse.ScanWorkflowSnapshots == null)
                return;
            
            await TimeMeasure.Measure(new TemplateLog("GenerateStatistics for scan (scanId {scanId})", [scan.Id]), async () =>
            {            
                // Keeps snapshots that are still running (StopTimestamp 0) or have never been
                // calculated. A stopped snapshot with a last calculation time is left out, while
                // one with StopTimestamp 0 is recalculated on every run.
                var remediationsStatisticsProjections = await _statisticsGenerator.GenerateRemediationsStatisticsOnDemand(
                    workflowSnapShotRpcResponse.ScanWorkflowSnapshots.Where(o =>
                        o.StopTimestamp == 0 || !o.WorkflowStatistics.LastCalculatedStatisticsTime.HasValue),
                    scan, cancellationToken);
                await _eventBusService.PublishUpdateWorkflowSnapShotsRemediationsStatisticsEvent(new  UpdateWorkflowSnapShotsRemediationsStatisticsEvent() {RemediationsStatisticsProjections = remediationsStatisticsProjections, TenantId = _eventBusTenantProvider.TenantId}, cancellationToken);
            });
        }
        catch (Exception ex)
        {
            // Any exception inside the try is logged with the scan's log template and not
            // rethrown, so the caller's loop continues with the next scan.
            var templateLog = scan.GetLogInfo();
            var msg = "Unable to generate statistics for scan " + templateLog.Template;
        
            Log.Error(ex, msg, templateLog.DataObjects);
        }
    }
}
