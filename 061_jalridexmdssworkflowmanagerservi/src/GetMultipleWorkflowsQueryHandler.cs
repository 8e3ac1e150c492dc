/*
 * Answers a multiple-workflow request by loading workflows from the repository and converting each
 * to a DTO. When the filter names a non-blank scan pool id, only that pool's workflows are loaded;
 * otherwise all are. Workflows that skip scanning are converted directly. The others are kept only
 * when their scan pool is found in the scan pool cache, with any failover pool looked up the same
 * way. On export, move and copy remediation configurations on each loaded entity are rewritten
 * with decrypted credentials before conversion, and the final list is ordered by type.
 */
namespace jalridex.mdss.workflowmanager.service;

using MediatR;

using Microsoft.Extensions.DependencyInjection;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

using System.Text.Json;

internal sealed class GetMultipleWorkflowsQueryHandler :
    IRequestHandler<GetMultipleWorkflowRequest, GetMultipleWorkflowResponse>
{
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Supplies the tenant id passed to credential decryption during export.
    /// </summary>
    private IEventBusTenantProvider _eventBusTenantProvider;
    /// <summary>
    /// Scan pool lookup by id; a miss here drops a scanning workflow from the result.
    /// </summary>
    private IReadCachedProvider<ScanPoolDto> _scanPoolCachedProvider;

    public GetMultipleWorkflowsQueryHandler(IWorkflowRepository workflowRepository,
        IServiceScopeFactory serviceScopeFactory,
        IEventBusTenantProvider eventBusTenantProvider, IReadCachedProvider<ScanPoolDto> scanPoolCachedProvider)
    {
        _eventBusTenantProvider = eventBusTenantProvider;
        _scanPoolCachedProvider = scanPoolCachedProvider;
        _workflowRepository = workflowRepository ?? throw new
            ArgumentNullException(nameof(workflowRepository));
        _serviceScopeFactory = serviceScopeFactory ?? throw new
            ArgumentNullException(nameof(serviceScopeFactory));
    }

    public async Task<GetMultipleWorkflowResponse> Handle(GetMultipleWorkflowRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null filter, or a null, empty or whitespace scan pool id, falls through to loading
        // every workflow.
        if (!string.IsNullOrWhiteSpace(request.MultipleWorkflowsFilter?.ScanPoolId))
        {
            IEnumerable<Workflow> res = await _workflowRepository
                .GetAllByScanPoolId(request.MultipleWorkflowsFilter.ScanPoolId, cancellationToken);

            return new GetMultipleWorkflowResponse
            {
                Workflows = [.. await GetMultipleWorkflow(res, cancellationToken, request.IsExport)],
                Result = HandlerResponse.ResultType.Ok,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }
        else
        {
            IEnumerable<Workflow> workflows = await _workflowRepository.GetAll(cancellationToken);

            return new GetMultipleWorkflowResponse
            {
                Workflows = [.. await GetMultipleWorkflow(workflows, cancellationToken, request.IsExport)],
                Result = HandlerResponse.ResultType.Ok,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            };
        }
    }

    /// <summary>
    /// Builds the DTO list one workflow at a time, awaiting cache lookups in sequence, and returns
    /// it sorted by Type.
    /// </summary>
    private async Task<IEnumerable<WorkflowDto>> GetMultipleWorkflow(IEnumerable<Workflow> workflows, CancellationToken cancellationToken, bool isExport = false)
    {
        List<WorkflowDto> result = [];
        foreach (Workflow workflow in workflows)
        {
            // These workflows need no scan pool, so they are always converted and never dropped.
            if (workflow.ScanProcessFlow == ScanProcessFlow.WithoutScanning)
            {
                ProcessWorkflowWithoutScanning(isExport, result, workflow);
                continue;
            }

            // A missing scan pool id is looked up as an empty string; if the cache returns null,
            // the workflow is left out of the result entirely.
            ScanPoolDto? scanPoolResponse = await _scanPoolCachedProvider.GetById(workflow.ScanPoolId ?? string.Empty, cancellationToken);
            if (scanPoolResponse != null)
            {
                ScanPoolDto? failoverScanPoolResponse = null;
                // A failover pool that is not found only leaves the failover argument null; the
                // workflow is still added.
                if (workflow.FailOverScanPoolId != null)
                {
                    ScanPoolDto? failOverScanPool = await _scanPoolCachedProvider.GetById(workflow.FailOverScanPoolId ?? string.Empty, cancellationToken);
                    failoverScanPoolResponse = failOverScanPool ?? null;
                }

                if (isExport)
                {
                    // Runs before conversion so the converter sees the rewritten remediation
                    // configurations.
                    ProcessMoveCopyRemediationsForExport(workflow);
                }
                result.Add(WorkflowConverter.ConvertToDto(workflow, scanPoolResponse, failoverScanPoolResponse));
            }
        }
        // Sorting happens after every append, so scanning and non-scanning workflows are
        // interleaved by type; OrderBy is stable, so equal types keep their repository order.
        result = [.. result.OrderBy(o => o.Type)];
        return result;
    }

    private void ProcessWorkflowWithoutScanning(bool isExport, List<WorkflowDto> result, Workflow workflow)
    {
        if (isExport)
        {
            ProcessMoveCopyRemediationsForExport(workflow);
        }
        result.Add(WorkflowConverter.ConvertToDto(workflow));
    }

    /// <summary>
    /// Mutates the Configuration of matching remediations on the loaded entity itself, since Where
    /// yields the same objects held in workflow.Remediations.
    /// </summary>
    private void ProcessMoveCopyRemediationsForExport(Workflow workflow)
    {
        IEnumerable<Remediation> remediations = workflow.Remediations
            .Where(r => r.HandlingType == RemediationHandlingType.MoveRemediation
                        || r.HandlingType == RemediationHandlingType.CopyRemediation);
        foreach (Remediation remediation in remediations)
        {
            // A configuration that deserializes to null is left unchanged.
            MoveCopyRemediationConfigDto? moveRemediation = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediation.Configuration);
            if (moveRemediation != null)
            {
                string processedCredentials = CredentialHelper.ProcessCredentials(moveRemediation.DestinationAccountInformation.Credentials,
                    _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);
                moveRemediation.DestinationAccountInformation.Credentials = processedCredentials;
                string? serializedData = JsonParser<MoveCopyRemediationConfigDto>.Serialize(moveRemediation);
                // If serialization yields null, the original configuration is kept.
                if (serializedData != null)
                {
                    remediation.Configuration = serializedData;
                }
            }
        }
    }
}
