/*
 * Periodically refreshes a cache of workflow rules for each on-premise scan instance of the
 * current tenant. DoJob, run through the MultiTenantJob base, times Execute. Execute asks the
 * event bus by RPC for all scan instances and keeps the on-premise ones. It then requests each
 * instance's rules through MediatR using that instance's URL and API key, and stores them in the
 * hash cache keyed by scan instance id. A failed instance list ends the run, while a failure for a
 * single instance is logged and the others continue. In performance mode the job does no work.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.job.dispatcher;

/// <summary>
/// Represents a job responsible for managing and fetching workflow rules from various scan instances.
/// This job runs at regular intervals to ensure that workflow rules are up-to-date and cached
/// in the system for efficient retrieval.
/// </summary>
internal sealed class WorkflowRulesJob : MultiTenantJob, IWorkflowRulesJob
{
    private readonly ICacheHashService _cacheService;
    private readonly IEventBusService _eventBusService;
    private readonly IMediator _mediator;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public WorkflowRulesJob(ICacheServiceFactory cacheServiceFactory, IEventBusService eventBusService, IMediator mediator, ITenantProvider tenantProvider, IEventBusTenantProvider eventBusTenantProvider) : base(mediator, tenantProvider)
    {
        _eventBusService = eventBusService;
        _mediator = mediator;
        _eventBusTenantProvider = eventBusTenantProvider;
        // The hash cache service is created once per job instance and reused by every run.
        _cacheService = cacheServiceFactory.CreateHashService();
    }
    
    /// <summary>
    /// The interval is five minutes normally; in performance mode it is zero and Execute returns at
    /// once.
    /// </summary>
    protected override TimeSpan RunInterval => EnvironmentVariable.PerformanceMode == false? TimeSpan.FromMinutes(5) : TimeSpan.Zero;
    protected override string JobName => nameof(WorkflowRulesJob);
    protected override bool UseSemaphore => true;

    protected override async Task DoJob(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The disposable returned by TimeMeasure.Start stays alive until DoJob ends, so the
        // measurement covers the whole of Execute.
        using var _ = TimeMeasure.Start(GetJobTemplateLog());
        await Execute(cancellationToken);
    }

    private async Task Execute(CancellationToken cancellationToken)
    {
        if (EnvironmentVariable.PerformanceMode)
            return;

        // An empty filter together with the event bus tenant id asks for every scan instance of
        // that tenant.
        var response = await _eventBusService
            .PublishRpc<GetMultipleScanInstancesEvent, GetMultipleScanInstancesRpcResponse>(new GetMultipleScanInstancesEvent{MultipleScanInstancesFilter = new MultipleScanInstancesFilter(), TenantId = _eventBusTenantProvider.TenantId}, cancellationToken);
        if (response.Result != RpcResponse.ResultType.Ok || response.ScanInstances == null)
        {
            Log.Error("Failed to get scan instances");
            return;
        }

        // Cloud or other non-on-premise instances are skipped and get no cache entry from this
        // job.
        var onPremiseScanInstances = response.ScanInstances.Where(si => si.ScanInstanceType == jalridex.mdss.core.infrastructure.ScanInstanceTypeDto.OnPremise);
        foreach (var scanInstanceDto in onPremiseScanInstances)
        {
            try
            {
                var wfr = await _mediator.Send(new GetWorkflowRulesMdCoreRequest { Url = scanInstanceDto.Url, ApiKey = scanInstanceDto.ApiKey }, cancellationToken);

                // A non-Ok result or missing rules leaves any entry stored by an earlier run in
                // place until it expires.
                if (wfr.Result != HandlerResponse.ResultType.Ok || wfr.WorkflowRules == null)
                {
                    Log.Warning("Failed to get workflow rules from scan instance {ScanInstanceUrl}", scanInstanceDto.Url);
                    continue;
                }

                // The key joins the prefix and the instance Id, so an instance with Id abc uses
                // WorkflowRules-abc. Entries expire after one day, and every successful
                // five-minute run sets them again.
                await _cacheService.Set(
                    $"WorkflowRules-{scanInstanceDto.Id}",
                    wfr.WorkflowRules,
                    new CacheOptions
                    {
                        ExpirationType = ExpirationType.Absolute,
                        ExpirationTimeSpan = TimeSpan.FromDays(1)
                    },
                    cancellationToken);
            }
            catch (Exception e)
            {
                // Any exception for one instance is logged with its URL, and the loop moves on to
                // the next instance.
                Log.Error(e, "Error occurred while fetching and caching workflow rules for scan instance {ScanInstanceUrl}", scanInstanceDto.Url);
            }
        }
    }
}
