/*
 * Periodically regenerates statistics for every running scan in the tenant's storages, then
 * retunes its own run interval to the size of the largest running scan. A run lists all storages
 * over the event bus and fetches each storage's scans in the Running state. It generates
 * statistics for each scan and publishes a chart-data event whenever generation returns true. The
 * running scans it collects are then sized by file count through a tenant-scoped repository and
 * mapped through a step table to an interval. The largest interval becomes RunInterval and is
 * passed to AdjustTimerInterval. A public method generates statistics for a single scan by id,
 * outside this cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using global::Quartz;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdcs.job.dispatcher;
using jalridex.mdcs.statistics;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class StatisticsJob : MultiTenantJob, IStatisticsJob
{
    private IEventBusService _eventBusService;
    private IWriteThroughCachedProvider<ScanDto> _scanCachedProvider;
    private IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IStatisticsGenerator _statisticsGenerator;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    
    /// <summary>
    /// The floor for the dynamic interval, and the value used whenever no scans are running.
    /// </summary>
    private static readonly TimeSpan DefaultInterval = TimeSpan.FromSeconds(10);
    /// <summary>
    /// The current interval returned by RunInterval; after construction only
    /// UpdateDynamicIntervalForAllScans changes it.
    /// </summary>
    private TimeSpan _cachedInterval;
    /// <summary>
    /// Maps an inclusive upper file count to an interval in seconds; the long.MaxValue key ensures
    /// every count matches some entry.
    /// </summary>
    private readonly Dictionary<long, int> _intervalThresholds;

    protected override bool UseSemaphore => true;
    protected override TimeSpan RunInterval => _cachedInterval;
    protected override string JobName => nameof(StatisticsJob);

    public StatisticsJob(
        IStatisticsGenerator statisticsGenerator,
        IEventBusService eventBusService,
        IWriteThroughCachedProvider<ScanDto> scanCachedProvider,
        IServiceScopeFactory serviceScopeFactory,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _scanCachedProvider = scanCachedProvider;
        _eventBusTenantProvider = eventBusTenantProvider;
        _statisticsGenerator = statisticsGenerator ?? throw new ArgumentNullException(nameof(statisticsGenerator));
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
        
        // Runs start at the default 10 seconds until a run finds running scans.
        _cachedInterval = DefaultInterval;
        
        // File scale based interval thresholds (step function)
        _intervalThresholds = new Dictionary<long, int>
        {
            { 10000, 10 },
            { 50000, 15 },
            { 100000, 30 },
            { 500000, 60 },
            { 1000000, 120 },
            { 2500000, 240 },
            { 5000000, 360 },
            { long.MaxValue, 600 } // 600 i.e. 10 minutes
        };
    }

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Measure wraps the whole run, interval update included, in a single timing log.
        await TimeMeasure.Measure(GetJobTemplateLog(), async () =>
        {
            await Execute(cancellationToken);
        });
    }
    
    private async Task Execute(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // EnumerateAll requests every storage of the tenant, and the list comes back as JSON in
        // ListContent.
        StorageDbQueryRpcResponse storageDbQueryRpcResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(
            new StorageDbQueryEvent
            {
                DbQueryType = StorageDbQueryType.EnumerateAll,
                TenantId = _eventBusTenantProvider.TenantId
            },
            cancellationToken
        );

        // Without the storage list nothing is generated and the interval keeps its current value
        // for this run.
        if (storageDbQueryRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            Log.Error("Failed to retrieve all storages while executing statistics job.");
            return;
        }

        // A null result from deserialization counts as a failure and ends the run before any scan
        // is touched.
        IEnumerable<NewStorage>? storages = JsonParser<NewStorage>.DeserializeCollection(storageDbQueryRpcResponse.ListContent);
        if (storages == null)
        {
            Log.Error("Failed to deserialize all storages while executing statistics job.");
            return;
        }

        // Collect all running scans from all storages
        var allRunningScans = new List<ScanDto>();

        foreach (var storage in storages)
        {
            // Also listen for cancellation request while iterating between storages
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Only this storage's scans in the Running state are requested.
                var result = await _eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent
                {
                    Filter = new GetScanEventFilter
                    {
                        StorageId = storage.Id,
                        ScanningState = [ScanningState.Running]
                    },
                    QueryToCall = GetScanQueryToCall.GetByEventFilter,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);

                // A failed response or a missing scan list skips just this storage, so its scans
                // count neither for statistics nor for the interval.
                if (result.Result != RpcResponse.ResultType.Success || result.Scans == null)
                {
                    Log.Error("Failed to retrieve running scans for storage {StorageId}", storage.Id);
                    continue;
                }

                // Also listen for cancellation request while iterating between scans
                cancellationToken.ThrowIfCancellationRequested();
                foreach (var scan in result.Scans)
                {
                    // Scans are processed one at a time. GenerateScanStatisticsJob logs its own
                    // failures, so a scan joins the list even when its statistics could not be
                    // generated.
                    await GenerateScanStatisticsJob(scan, cancellationToken);
                    allRunningScans.Add(scan);
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                var logInfo = storage.GetLogInfo();
                string msg = $"Unable to generate statistics for storage {logInfo.Template}";

                Log.Error(e, msg, logInfo.DataObjects);
            }
        }

        // The interval is recomputed from all running scans seen in this run, even if some
        // storages were skipped.
        await UpdateDynamicIntervalForAllScans(allRunningScans, cancellationToken);
    }
    
    private async Task UpdateDynamicIntervalForAllScans(List<ScanDto> allRunningScans, CancellationToken cancellationToken)
    {
        try
        {
            // With no running scans the interval falls back to the default; if it already is the
            // default, nothing is logged or adjusted.
            if (allRunningScans.Count == 0)
            {
                // Reset to default interval when no running scans
                if (_cachedInterval != DefaultInterval)
                {
                    Log.Information("StatisticsJob interval reset to default: {OldInterval}s → {NewInterval}s (no running scans)", 
                        _cachedInterval.TotalSeconds, DefaultInterval.TotalSeconds);
                    _cachedInterval = DefaultInterval;
                    AdjustTimerInterval((int)DefaultInterval.TotalSeconds);
                }
                return;
            }

            // The repository comes from a scope created for this tenant and is disposed together
            // with the scope when the method ends.
            using var scope = _serviceScopeFactory.CreateScopeForTenant(_eventBusTenantProvider.TenantId);
            var fileRepository = scope.ServiceProvider.GetRequiredService<IFileRepository>();

            // Because the search starts at the default, a scan raises the interval only if its
            // step exceeds 10 seconds; scans of up to 10,000 files never set scanWithMaxFiles.
            var maxInterval = DefaultInterval;
            var scanWithMaxFiles = "";
            long maxFileCount = 0;

            foreach (var scanId in allRunningScans.Select(scan => scan.Id))
            {
                // File counts are queried one scan at a time; a failure here lands in the outer
                // catch and leaves the current interval unchanged.
                var fileCount = await fileRepository.GetTotalFilesCountByScanId(scanId, cancellationToken);
                var scanInterval = CalculateIntervalBasedOnFileCount(fileCount);

                // The strict comparison keeps the first scan that reaches the top step, so later
                // ties do not replace the logged scan id.
                if (scanInterval > maxInterval)
                {
                    maxInterval = scanInterval;
                    scanWithMaxFiles = scanId;
                    maxFileCount = fileCount;
                }
            }

            // Example: with 30 s cached and a largest scan of 600,000 files, the step gives 120 s,
            // so the log says increased from 30 to 120 and the timer moves to 120 seconds.
            if (_cachedInterval != maxInterval)
            {
                var changeDirection = maxInterval > _cachedInterval ? "increased" : "decreased";
                Log.Information("StatisticsJob interval {Direction}: {OldInterval}s → {NewInterval}s for ~{TotalFiles} files from scan {ScanId} ({TotalScans} running scans)",
                    changeDirection, _cachedInterval.TotalSeconds, maxInterval.TotalSeconds,
                    maxFileCount, scanWithMaxFiles, allRunningScans.Count);

                _cachedInterval = maxInterval;
                // AdjustTimerInterval takes whole seconds, and the table values and the default
                // are all whole numbers, so the cast drops nothing.
                AdjustTimerInterval((int)maxInterval.TotalSeconds);
            }
        }
        catch (Exception e)
        {
            // Catches every exception, cancellation included, so a failed interval update never
            // fails the run itself.
            Log.Warning(e, "Failed to update dynamic interval, keeping current interval");
        }
    }

    /// <summary>
    /// Returns the interval of the smallest threshold that is at least the count. For 75,000 files
    /// it passes 10,000 and 50,000 and stops at 100,000, giving 30 seconds; sorting matters because
    /// Dictionary enumeration order is not guaranteed.
    /// </summary>
    private TimeSpan CalculateIntervalBasedOnFileCount(long totalFileCount)
    {
        // Find the appropriate interval based on file count thresholds
        foreach (var threshold in _intervalThresholds.OrderBy(x => x.Key))
        {
            // Bounds are inclusive: exactly 10,000 files still gets 10 seconds, while 10,001 gets
            // 15.
            if (totalFileCount <= threshold.Key)
            {
                return TimeSpan.FromSeconds(threshold.Value);
            }
        }
        
        // If no threshold found, return the maximum interval
        return TimeSpan.FromSeconds(_intervalThresholds[long.MaxValue]);
    }
    
    /// <summary>
    /// Regenerates statistics for one scan on request, under the same job timing log. The scan is
    /// read through the write-through cache provider, and an unknown id does nothing. Otherwise a
    /// chart-data event for the scan's storage is published once generation finishes.
    /// </summary>
    public async Task GenerateScanStatisticsOnDemand(string scanId, bool shouldRefreshDailyStats = false, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await TimeMeasure.Measure(GetJobTemplateLog(), async () =>
        {
            var scan = await _scanCachedProvider.GetById(scanId, cancellationToken);
            if (scan != null)
            {
                await _statisticsGenerator.GenerateStatisticsOnDemand(scan, shouldRefreshDailyStats, cancellationToken);
                await _eventBusService.PublishComputeChartDataApiEvent(new ComputeChartDataApiEvent { StorageId = scan.StorageId, TenantId = _eventBusTenantProvider.TenantId }, cancellationToken);
            }
        });
    }
    
    /// <summary>
    /// Generates periodic statistics for one scan under its own timing log keyed by scan id. It
    /// publishes a chart-data event for the scan's storage only when the generator returns true.
    /// </summary>
    private async Task GenerateScanStatisticsJob(ScanDto scan, CancellationToken cancellationToken = default)
    {
        // A cancellation that was already requested throws here, before the try, so it reaches the
        // caller instead of being logged.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            bool result = await TimeMeasure.Measure(new TemplateLog("GenerateStatistics for scan (scanId {scanId})", [scan.Id]), async () =>
            {
                return await _statisticsGenerator.GenerateStatistics(scan, cancellationToken);
            });

            if (result)
            {
                await _eventBusService.PublishComputeChartDataApiEvent(new ComputeChartDataApiEvent 
                    { 
                        StorageId = scan.StorageId, 
                        TenantId = _eventBusTenantProvider.TenantId 
                    }, cancellationToken);
            }
        }
        catch (Exception e)
        {
            // Failures inside the try, whether from generation or publishing, are logged with the
            // scan's log template and swallowed, so the next scan still runs.
            var logInfo = scan.GetLogInfo();
            string msg = $"Unable to generate statistics for scan {logInfo.Template}";

            Log.Error(e, msg, logInfo.DataObjects);
        }
    }
}
