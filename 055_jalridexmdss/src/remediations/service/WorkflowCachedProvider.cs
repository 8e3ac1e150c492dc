/*
 * Looks up a workflow by id, first in a hash cache under the key "Workflow-{id}" and, on a miss,
 * by sending an RPC over the event bus to another service, scoped to the current tenant. Either
 * source is copied field by field into a new WorkflowDto before it is returned. If the RPC reply
 * is a failure or carries no workflow, the method logs an error and returns null.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

internal sealed class WorkflowCachedProvider(
    ICacheServiceFactory cacheServiceFactory,
    IEventBusService eventBusService,
    IEventBusTenantProvider eventBusTenantProvider) : IReadCachedProvider<WorkflowDto>
{
    private ICacheServiceFactory _cacheServiceFactory = cacheServiceFactory;
    private IEventBusService _eventBusService = eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;

    /// <summary>
    /// Each call creates a fresh hash service from the factory; for id "42" the cache key is
    /// "Workflow-42".
    /// </summary>
    public async Task<WorkflowDto?> GetById(string id, CancellationToken cancellationToken)
    {
        //First try to get from cache
        var workflowCache = await _cacheServiceFactory.CreateHashService().Get<WorkflowDto>($"Workflow-{id}", cancellationToken);   
        if (workflowCache is not null)
        {
            // Rules is copied into a new list, so a caller that changes the returned list does not
            // change the cached object's collection; the other members are assigned directly.
            return new WorkflowDto
            {
                Id = workflowCache.Id,
                Name = workflowCache.Name,
                Rules = workflowCache.Rules?.ToList(),
                ScanPoolId = workflowCache.ScanPoolId,
                FailOverScanPoolId = workflowCache.FailOverScanPoolId,
                Filters = workflowCache.Filters,
                UserAgent = workflowCache.UserAgent,
                ScanPool = workflowCache.ScanPool,
                FailOverScanPool = workflowCache.FailOverScanPool,
                FileDefinition = workflowCache.FileDefinition,
                Remediations = workflowCache.Remediations,
                ScanProcessFlow = workflowCache.ScanProcessFlow,
                IsIdentityScanningEnabled = workflowCache.IsIdentityScanningEnabled,
                ScanIntervalDays = workflowCache.ScanIntervalDays,
            };
        }

        // The tenant id is read from the tenant provider at call time, so the request belongs to
        // whichever tenant that provider reports at that moment.
        var rpcResponse = await _eventBusService.PublishRpc<GetSingleWorkflowRpcEvent, GetSingleWorkflowResponse>(new GetSingleWorkflowRpcEvent
        {
            SingleWorkflowFilter = new SingleWorkflowFilter
            {
                WorkflowId = id
            },
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
        // A non-success result and a success with no workflow are both treated as not found; in
        // either case the reply's message is logged and null is returned.
        if (rpcResponse.Result != RpcResponse.ResultType.Success || rpcResponse.Workflow == null)
        {
            Serilog.Log.Error("Workflow with id {WorkflowId} not found. Response: {Response}", id, rpcResponse.ResponseMessage);
            return null;
        }
        // This is the same mapping as the cache branch, including the new Rules list.
        return new WorkflowDto
        {
            Id = rpcResponse.Workflow.Id,
            Name = rpcResponse.Workflow.Name,
            Rules = rpcResponse.Workflow.Rules?.ToList(),
            ScanPoolId = rpcResponse.Workflow.ScanPoolId,
            FailOverScanPoolId = rpcResponse.Workflow.FailOverScanPoolId,
            Filters = rpcResponse.Workflow.Filters,
            UserAgent = rpcResponse.Workflow.UserAgent,
            ScanPool = rpcResponse.Workflow.ScanPool,
            FailOverScanPool = rpcResponse.Workflow.FailOverScanPool,
            FileDefinition = rpcResponse.Workflow.FileDefinition,
            ScanProcessFlow = rpcResponse.Workflow.ScanProcessFlow,
            Remediations = rpcResponse.Workflow.Remediations,
            IsIdentityScanningEnabled = rpcResponse.Workflow.IsIdentityScanningEnabled,
            ScanIntervalDays = rpcResponse.Workflow.ScanIntervalDays,
        };
    }
}
