/*
 * Reads a workflow by id, first from a hash cache and otherwise through an RPC over the event bus
 * for the current tenant. On either path the caller receives a newly built WorkflowDto whose Rules
 * and Remediations are new lists, so adding or removing entries on the result does not touch the
 * lists of the cached or received object. A null return means the RPC failed or returned no
 * workflow. That failure is logged through Serilog's static Log, not an injected logger.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal sealed class WorkflowCachedProvider : IReadCachedProvider<WorkflowDto>
{
    private ICacheServiceFactory _cacheServiceFactory;
    private IEventBusService _eventBus;
    /// <summary>
    /// Supplies the tenant id, read at the moment each RPC request is built.
    /// </summary>
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public WorkflowCachedProvider(
        ICacheServiceFactory cacheServiceFactory,
        IEventBusService eventBusService,
        IEventBusTenantProvider eventBusTenantProvider
    )
    {
        _cacheServiceFactory = cacheServiceFactory;
        _eventBus = eventBusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<WorkflowDto?> GetById(string id, CancellationToken cancellationToken)
    {
        // For id "42" the cache key is "Workflow-42".
        var cacheKey = $"Workflow-{id}";

        // A hash service is created from the factory on every call; a null result counts as a
        // cache miss and falls through to the RPC.
        var cachedWorkflow = await _cacheServiceFactory
            .CreateHashService()
            .Get<WorkflowDto>(cacheKey, cancellationToken);
        if (cachedWorkflow is not null)
        {
            // Rules may be null and is then left null; Remediations is copied into a new list.
            return new WorkflowDto
            {
                Id = cachedWorkflow.Id,
                Name = cachedWorkflow.Name,
                ScanProcessFlow = cachedWorkflow.ScanProcessFlow,
                IsIdentityScanningEnabled = cachedWorkflow.IsIdentityScanningEnabled,
                ScanIntervalDays = cachedWorkflow.ScanIntervalDays,
                Rules = cachedWorkflow.Rules?.ToList(),
                ScanPoolId = cachedWorkflow.ScanPoolId,
                FailOverScanPoolId = cachedWorkflow.FailOverScanPoolId,
                Filters = cachedWorkflow.Filters,
                Remediations = cachedWorkflow.Remediations.ToList(),
            };
        }

        var getWorkflowResponse = await _eventBus.PublishGetSingleWorkflowEvent(
            new GetSingleWorkflowRpcEvent
            {
                SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = id },
                TenantId = _eventBusTenantProvider.TenantId,
            },
            cancellationToken
        );

        // Treated as not found when the RPC result is anything but Success, or when it reports
        // Success with no workflow.
        if (
            getWorkflowResponse.Result != RpcResponse.ResultType.Success
            || getWorkflowResponse.Workflow == null
        )
        {
            Log.Error(
                "Workflow with id {WorkflowId} not found. Response: {Response}",
                id,
                getWorkflowResponse.ResponseMessage
            );
            return null;
        }

        // Same field mapping as the cache-hit branch, built from the RPC response.
        return new WorkflowDto
        {
            Id = getWorkflowResponse.Workflow.Id,
            Name = getWorkflowResponse.Workflow.Name,
            Rules = getWorkflowResponse.Workflow.Rules?.ToList(),
            ScanPoolId = getWorkflowResponse.Workflow.ScanPoolId,
            ScanProcessFlow = getWorkflowResponse.Workflow.ScanProcessFlow,
            IsIdentityScanningEnabled = getWorkflowResponse.Workflow.IsIdentityScanningEnabled,
            ScanIntervalDays = getWorkflowResponse.Workflow.ScanIntervalDays,
            FailOverScanPoolId = getWorkflowResponse.Workflow.FailOverScanPoolId,
            Filters = getWorkflowResponse.Workflow.Filters,
            Remediations = getWorkflowResponse.Workflow.Remediations.ToList(),
        };
    }
}
