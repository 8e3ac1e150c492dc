/*
 * Backfills statistics for every scan of every storage of the tenant, whatever the scan's state.
 * It lists storages over the event bus and fetches each storage's scans with no state filter. It
 * then calls the on-demand generator for each scan in turn, with the daily stats refresh turned
 * off. Failures are logged per storage and per scan and the loop moves on, while cancellation
 * stops the whole pass. No chart-data events are published.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.job.dispatcher;
using jalridex.mdcs.statistics;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class StatisticsRetroactiveJob : OneTimeMultiTenantJob, IStatisticsRetroactiveJob
{
    private IEventBusService _eventBusService;
    private IStatisticsGenerator _statisticsGenerator;
    private IEventBusTenantProvider _eventBusTenantProvider;

    /// <summary>
    /// The interval is zero and no semaphore is used; when this runs is left to the one-time base
    /// class.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.Zero;
    protected override bool UseSemaphore => false;
    protected override string JobName => nameof(StatisticsRetroactiveJob);

    public StatisticsRetroactiveJob(IEventBusService eventBusService,
        IStatisticsGenerator statisticsGenerator,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _statisticsGenerator = statisticsGenerator;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The timing scope spans the full backfill across all storages.
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }
    
    private async Task Execute(CancellationToken cancellationToken)
    {
        // The same storage enumeration as the periodic job: all storages of the tenant, returned
        // as JSON in ListContent.
        StorageDbQueryRpcResponse storageDbQueryRpcResponse = await _eventBusService.PublishRpc<StorageDbQueryEvent, StorageDbQueryRpcResponse>(
            new StorageDbQueryEvent
            {
                DbQueryType = StorageDbQueryType.EnumerateAll,
                TenantId = _eventBusTenantProvider.TenantId
            },
            cancellationToken
        );

        // A failure here ends the backfill before any statistics are generated.
        if (storageDbQueryRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            Log.Error("Failed to retrieve all storages while executing retroactive statistics job.");
            return;
        }

        var storages = JsonParser<NewStorage>.DeserializeCollection(storageDbQueryRpcResponse.ListContent);
        if (storages == null)
        {
            Log.Error("Failed to deserialize all storages while executing retroactive statistics job.");
            return;
        }

        foreach (var storage in storages)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // The filter holds only the storage id, so scans in every scanning state are
                // returned, not just running ones.
                var result = await _eventBusService.PublishGetAllPaginatedScansRpcEvent(new GetScanEvent
                {
                    Filter = new GetScanEventFilter
                    {
                        StorageId = storage.Id
                    },
                    QueryToCall = GetScanQueryToCall.GetByEventFilter,
                    TenantId = _eventBusTenantProvider.TenantId
                }, cancellationToken);

                // A failed response or a missing scan list skips only this storage.
                if (result.Result != RpcResponse.ResultType.Success || result.Scans == null)
                {
                    Log.Error("Failed to retrieve scans for storage {StorageId} while executing retroactive statistics job.", storage.Id);
                    continue;
                }

                // Per-scan errors are handled inside this call, so what reaches the catch below is
                // cancellation or an error raised outside the per-scan handling.
                await GenerateStatisticsForScans(result.Scans, cancellationToken);
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Cancellation bypasses this handler and stops the pass; any other error is logged
                // with the storage's template and the next storage is tried.
                var logInfo = storage.GetLogInfo();
                string msg = $"Unable to generate retroactive statistics for storage {logInfo.Template}";

                Log.Error(e, msg, logInfo.DataObjects);
            }
        }
    }

    /// <summary>
    /// All DB calls are executed throughout the method call StatisticsGenerator.GenerateStatisticsOnDemand()
    /// </summary>
    private async Task GenerateStatisticsForScans(IEnumerable<ScanDto> scans, CancellationToken cancellationToken)
    {
        foreach (var scan in scans)
        {
            // Cancellation is checked before each scan, so a stop takes effect between scans.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Daily statistics are not refreshed during the backfill.
                const bool shouldRefreshDailyStats = false;
                var templateLog = new TemplateLog("GenerateStatisticsForced for scan (scanId {scanId})", [scan.Id]);
                using (TimeMeasure.Start(templateLog))
                {
                    // Each scan is awaited in turn, so scans are processed strictly one after
                    // another.
                    await _statisticsGenerator.GenerateStatisticsOnDemand(scan, shouldRefreshDailyStats, cancellationToken);
                }
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any error other than cancellation is logged for this scan, and the remaining
                // scans continue.
                var logInfo = scan.GetLogInfo();
                string msg = $"Unable to generate retroactive statistics for scan {logInfo.Template}";

                Log.Error(e, msg, logInfo.DataObjects);
            }
        }
    }
}
