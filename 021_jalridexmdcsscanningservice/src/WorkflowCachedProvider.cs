/*
 * Reads a workflow by id cache-first under the hash key "Workflow-{id}". On a miss, it falls back
 * to a single-workflow RPC over the event bus for the current tenant. Both paths copy the same
 * eight members into a fresh WorkflowDto, so callers get the same shape either way. Any
 * WorkflowDto member not listed keeps its default.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.scanning.service;

internal sealed class WorkflowCachedProvider : IReadCachedProvider<WorkflowDto>
{
    private ICacheServiceFactory _cacheServiceFactory;
    private IEventBusService _eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    public WorkflowCachedProvider(ICacheServiceFactory cacheServiceFactory, IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _cacheServiceFactory = cacheServiceFactory;
        _eventBusService = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
    }
    public async Task<WorkflowDto?> GetById(string id, CancellationToken cancellationToken)
    {
        var cacheService = _cacheServiceFactory.CreateHashService();
        var workflowCache = await cacheService.Get<WorkflowDto>($"Workflow-{id}", cancellationToken);

        if (workflowCache is not null)
        {
            // The spread copies Rules into a new collection, so adding or removing rules on the
            // returned object leaves the cached object's list as it was. Filters, Remediations and
            // the other members are assigned as they are.
            return new WorkflowDto
            {
                Id = workflowCache.Id,
                Name = workflowCache.Name,
                Filters = workflowCache.Filters,
                Remediations = workflowCache.Remediations,
                Rules = [.. workflowCache.Rules],
                UserAgent = workflowCache.UserAgent,
                IsIdentityScanningEnabled = workflowCache.IsIdentityScanningEnabled,
                ScanProcessFlow = workflowCache.ScanProcessFlow
            };
        }
        // invoke Scanning Service by EventBus
        var singleWorkflowResponse = await _eventBusService.PublishGetSingleWorkflowEvent(new GetSingleWorkflowRpcEvent
        {
            SingleWorkflowFilter = new SingleWorkflowFilter
            {
                WorkflowId = id
            },
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // A non-success result and a success carrying no Workflow both count as not found. The
        // logged ResponseMessage is what tells these two cases apart.
        if (singleWorkflowResponse.Result != RpcResponse.ResultType.Success || singleWorkflowResponse.Workflow == null)
        {
            Log.Error("Workflow with id {WorkflowId} not found. Response: {Response}", id, singleWorkflowResponse.ResponseMessage);
            return null;
        }
        // workflowCache is reused only as the return value. The workflow built from the RPC reply
        // is not written to the cache, so each miss for this id repeats the RPC.
        workflowCache = new WorkflowDto
        {
            Id = singleWorkflowResponse.Workflow.Id,
            Name = singleWorkflowResponse.Workflow.Name,
            Filters = singleWorkflowResponse.Workflow.Filters,
            Remediations = singleWorkflowResponse.Workflow.Remediations,
            Rules = [.. singleWorkflowResponse.Workflow.Rules],
            UserAgent = singleWorkflowResponse.Workflow.UserAgent,
            IsIdentityScanningEnabled = singleWorkflowResponse.Workflow.IsIdentityScanningEnabled,
            ScanProcessFlow = singleWorkflowResponse.Workflow.ScanProcessFlow
        };
        return workflowCache;
    }
}
