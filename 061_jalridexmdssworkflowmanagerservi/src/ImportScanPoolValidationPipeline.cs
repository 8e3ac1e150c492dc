/*
 * Handles a scan pool import by publishing an import event on the event bus, stamped with the
 * current tenant, and turning the RPC reply into a handler response. When the reply reports that a
 * default scan pool was replaced, every workflow still pointing at the old pool is switched to the
 * imported one through the cached workflow provider. Every returned response carries the whole RPC
 * reply serialized as JSON in ScanPoolResponse.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ImportScanPoolValidationPipeline : IImportScanPoolValidationPipeline
{
    private readonly IEventBusService _eventbusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;

    public ImportScanPoolValidationPipeline(
        IEventBusService eventbusService,
        IEventBusTenantProvider eventBusTenantProvider,
        IWorkflowRepository workflowRepository,
        ICachedProviderFactory cachedProviderFactory)
    {
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
        _workflowRepository = workflowRepository;
        // The cached workflow provider is built once per pipeline instance and reused for every
        // remap update.
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
    }

    /// <summary>
    /// Cancellation is checked only once, before publishing; after that the token is just passed on
    /// to the bus and update calls.
    /// </summary>
    public async Task<ImportScanPoolValidationPipelineResponse> Handle(ImportScanPoolValidationPipelineRequest request, CancellationToken cancellationToken)
    {
        // cancellation token
        cancellationToken.ThrowIfCancellationRequested();

        var importScanPoolResult = await _eventbusService.PublishImportScanPoolEvent(new ImportScanPoolEvent
        {
            ScanPool = request.ScanPool,
            TenantId = _eventBusTenantProvider.TenantId,
            UserInfo = request.UserInfo
        }, cancellationToken);

        // Any RPC result other than Success becomes a Failure that forwards the reply's message,
        // key and message parameters unchanged.
        if (importScanPoolResult.Result != RpcResponse.ResultType.Success)
        {
            return new ImportScanPoolValidationPipelineResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = importScanPoolResult.ResponseMessage,
                ResponseKey = importScanPoolResult.ResponseKey,
                ResponseMessageParams = importScanPoolResult.ResponseMessageParams,
                ScanPoolResponse = JsonSerializer.Serialize(importScanPoolResult)
            };
        }

        // If an existing default scan pool was replaced, cascade the reference update to all workflows.
        if (importScanPoolResult.ReplacedDefaultPoolId != null && importScanPoolResult.ImportedScanPoolId != null)
        {
            // Both ids must be present; a reply carrying only one of them skips the remap and is
            // reported as a success.
            var remapResult = await RemapWorkflows(importScanPoolResult.ReplacedDefaultPoolId, importScanPoolResult.ImportedScanPoolId, cancellationToken);

            if (!remapResult)
            {
                Log.Error(
                    "Failed to remap workflows for scan pool import (id: {ScanPoolId}, replacedId: {ReplacedScanPoolId})",
                    importScanPoolResult.ImportedScanPoolId,
                    importScanPoolResult.ReplacedDefaultPoolId
                );

                // The import event has already returned Success at this point; this branch only
                // changes the outcome to a fixed message and key, without message parameters.
                return new ImportScanPoolValidationPipelineResponse
                {
                    Result = HandlerResponse.ResultType.Failure,
                    ResponseMessage = "We were unable to import the requested Scan Pool.",
                    ResponseKey = "REST_API_MSG_IMPORT_SCAN_POOL_FAILED",
                    ScanPoolResponse = JsonSerializer.Serialize(importScanPoolResult)
                };
            }
        }

        return new ImportScanPoolValidationPipelineResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ScanPoolResponse = JsonSerializer.Serialize(importScanPoolResult)
        };
    }

    /// <summary>
    /// Remaps all workflows that reference the replaced default scan pool to the new scan pool.
    /// </summary>
    private async Task<bool> RemapWorkflows(string oldPoolId, string newPoolId, CancellationToken cancellationToken)
    {
        // Only workflows whose ScanPoolId currently equals oldPoolId are loaded; an empty list
        // makes All return true, so having nothing to remap counts as success.
        var workflows = await _workflowRepository.GetAllByScanPoolId(oldPoolId, cancellationToken);

        System.Linq.Expressions.Expression<Func<Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<Workflow>, Microsoft.EntityFrameworkCore.Query.SetPropertyCalls<Workflow>>> updateDefinition = set =>
            set.SetProperty(w => w.ScanPoolId, newPoolId);

        // All updates are started at once and awaited together, so they run with no fixed order;
        // for example, results [true, false, true] make the method return false.
        var updateTasks = workflows.Select(workflow =>
            _workflowCachedProvider.ExecuteUpdateCommand(workflow.Id, updateDefinition, cancellationToken));

        var results = await Task.WhenAll(updateTasks);
        return results.All(r => r);
    }
}
