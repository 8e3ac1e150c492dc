/*
 * Caches a health snapshot for each scan instance of type MdCore that belongs to the current
 * tenant. Each run asks over the event bus for all scan instances, sending an empty filter. For
 * each MdCore instance it then queries the load status through MediatR, and also the detailed load
 * status when the instance has a non-blank API key. License status and scan queue come from the
 * plain load query and stats come from the detailed one. The combined record goes into a hash
 * cache under a per-instance key for one day, and a failure on one instance does not block the
 * rest.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.caching;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

internal sealed class ScanInstanceHealthStatusJob : MultiTenantJob, IScanInstanceHealthStatusJob
{
    private readonly IEventBusService _eventBusService;
    private readonly IMediator _mediator;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    /// <summary>
    /// Created once in the constructor from the factory and reused by every run.
    /// </summary>
    private readonly ICacheHashService _cacheService;

    /// <summary>
    /// The seconds between runs come from an environment variable, read each time the interval is
    /// requested.
    /// </summary>
    protected override TimeSpan RunInterval => TimeSpan.FromSeconds((double)EnvironmentVariable.ReadyZCacheJobSeconds);
    protected override string JobName => nameof(ScanInstanceHealthStatusJob);
    protected override bool UseSemaphore => true;

    public ScanInstanceHealthStatusJob(ICacheServiceFactory cacheServiceFactory,
        IEventBusService eventBusService,
        IMediator mediator,
        ITenantProvider tenantProvider,
        IEventBusTenantProvider eventBusTenantProvider)
        : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _mediator = mediator;
        _eventBusTenantProvider = eventBusTenantProvider;
        _cacheService = cacheServiceFactory.CreateHashService();
    }

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The timing scope covers the whole fetch-and-cache pass and ends when Execute returns or
        // throws.
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }
    
    private async Task Execute(CancellationToken cancellationToken)
    {
        // An empty MultipleScanInstancesFilter is sent with the tenant id, so the response holds
        // scan instances of every type; they are narrowed to MdCore further down.
        var getMultipleScanInstancesRpcResponse = await _eventBusService.PublishRpc<GetMultipleScanInstancesEvent, GetMultipleScanInstancesRpcResponse>(new GetMultipleScanInstancesEvent
        {
            MultipleScanInstancesFilter = new MultipleScanInstancesFilter(),
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
        
        // A failed RPC or a missing list ends the run with nothing written; entries cached by
        // earlier runs stay until their one-day expiry.
        if (getMultipleScanInstancesRpcResponse.Result != RpcResponse.ResultType.Success || getMultipleScanInstancesRpcResponse.ScanInstances == null)
        {
            Serilog.Log.Error("Failed to get scan instances");
            return;
        }
        
        await GetMdCoreInstancesHealthStatus(getMultipleScanInstancesRpcResponse, cancellationToken);
    }

    private async Task GetMdCoreInstancesHealthStatus(GetMultipleScanInstancesRpcResponse getMultipleScanInstancesRpcResponse, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // Only instances typed MdCore are polled, so instances of other types never get a cached
        // health entry from this job.
        var onPremScanInstances = getMultipleScanInstancesRpcResponse.ScanInstances.Where(o => o.ScanInstanceType == ScanInstanceTypeDto.MdCore);
        foreach (var scanInstanceDto in onPremScanInstances)
        {
            try
            {
                GetDetailedLoadStatusMdCoreQueryResponse? getDetailedLoadStatusMdCoreQueryResponse = null;
                // Without an API key the detailed query is skipped and its response stays null,
                // which the skip check below treats as not successful.
                if (!string.IsNullOrWhiteSpace(scanInstanceDto.ApiKey))
                {
                    getDetailedLoadStatusMdCoreQueryResponse = await _mediator.Send(new GetDetailedLoadStatusMdCoreQueryRequest
                    {
                        Url = scanInstanceDto.Url,
                        ApiKey = scanInstanceDto.ApiKey
                    }, cancellationToken);

                    if (getDetailedLoadStatusMdCoreQueryResponse.Result != HandlerResponse.ResultType.Success)
                    {
                        Serilog.Log.Warning("Failed to get detailed load status from scan instance {ScanInstanceUrl}", scanInstanceDto.Url);
                        // Do not continue since saving to cache; partial data would cause stale LoadStatus.Stats to persist when _scanLoadStatusResponse is later updated with noNewInfo
                    }
                }
                // The plain load status query needs only the URL and runs for every MdCore
                // instance, whether or not the detailed query ran or succeeded.
                var getLoadStatusMdCoreQueryResponse = await _mediator.Send(new GetLoadStatusMdCoreQueryRequest
                {
                    Url = scanInstanceDto.Url
                }, cancellationToken);
                
                if (getLoadStatusMdCoreQueryResponse.Result != HandlerResponse.ResultType.Success)
                {
                    Serilog.Log.Warning("Failed to get load status from scan instance {ScanInstanceUrl}", scanInstanceDto.Url);
                    // Do not continue since saving to cache; partial data would cause stale LoadStatus.Stats to persist when _scanLoadStatusResponse is later updated with noNewInfo
                }

                // Caching is skipped only when neither query succeeded. Example: with no API key
                // and a successful plain query, null?.Result is not Success but the plain result
                // is, so the record is still written with null Stats.
                if (getLoadStatusMdCoreQueryResponse.Result != HandlerResponse.ResultType.Success && getDetailedLoadStatusMdCoreQueryResponse?.Result != HandlerResponse.ResultType.Success) continue;
                // Each field is taken from its own source: LicenseStatus and ScanQueue from the
                // plain response, Stats from the detailed one. A source that is missing yields
                // null for its fields.
                var scanInstanceHealthStatus = new ScanInstanceHealthStatus
                {
                    LicenseStatus = getLoadStatusMdCoreQueryResponse.ScanInstanceHealthStatus?.LicenseStatus,
                    Stats = getDetailedLoadStatusMdCoreQueryResponse?.ScanInstanceHealthStatus?.Stats,
                    ScanQueue = getLoadStatusMdCoreQueryResponse.ScanInstanceHealthStatus?.ScanQueue
                };
                // The key is built from the instance id, so each run overwrites that instance's
                // previous snapshot and restarts its one-day relative expiry.
                await _cacheService.Set($"ScanInstanceHealthStatus-{scanInstanceDto.Id}", scanInstanceHealthStatus, new CacheOptions
                {
                    ExpirationType = ExpirationType.Relative,
                    ExpirationTimeSpan = TimeSpan.FromDays(1)
                }, cancellationToken);
                getDetailedLoadStatusMdCoreQueryResponse = null; // Help GC
            }
            catch (Exception e)
            {
                // Any exception for this instance is logged with its id, and the loop continues
                // with the next instance.
                Serilog.Log.Warning(e, "Failed to get health status for scan instance {ScanInstanceId}", scanInstanceDto.Id);
            }
        }
    }
}
