/*
 * Imports one workflow from an import DTO into the cached store, then imports its remediations
 * through the mediator. Execute rejects an id that is already stored. It lets the import validator
 * build the Workflow entity, demotes that entity if it is a default and a default already exists,
 * and hands it with all stored workflows to the renaming helper. It then adds the entity through
 * the cached provider. Handle uses Execute's response both to gate the remediation loop and as the
 * value it logs under the Import action and returns.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;
using MediatR;
using jalridex.mdss.caching;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Imports one workflow, then, if that succeeded, each of its remediations; remediation failures are
/// only logged and do not change the returned result.
/// </summary>
internal class ImportWorkflowCommandHandler : IRequestHandler<ImportWorkflowCommandRequest, ImportWorkflowCommandResponse>
{
    private IWorkflowRepository _workflowRepository;
    private IWorkflowLogService _workflowLogService;
    private IMediator _mediator;
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;

    public ImportWorkflowCommandHandler(IWorkflowRepository workflowRepository, IWorkflowLogService workflowLogService,
        IMediator mediator, ICachedProviderFactory cachedProviderFactory)
    {
        _workflowRepository = workflowRepository;
        _workflowLogService = workflowLogService;
        _mediator = mediator;
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
    }

    public async Task<ImportWorkflowCommandResponse> Handle(ImportWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Execute's response is the only result returned. Remediation outcomes never modify it.
        var executeResponse = await Execute(request.Workflow, cancellationToken);
        // Remediations are imported only when the workflow import succeeded, so a rejected import
        // adds none of them.
        foreach (var remediation in executeResponse.Result == HandlerResponse.ResultType.OK ? request.Workflow.Remediations : [])
        {
            // Each remediation request carries the whole remediation list of the workflow and the
            // request's storages, alongside the single remediation DTO being imported.
            var importRemediationResponse = await _mediator.Send(new ImportRemediationCommandRequest
            {
                ImportRemediationDto = new ImportRemediationDto
                {
                    Configuration = remediation.Configuration,
                    HandlingType = remediation.HandlingType,
                    IsEnabled = remediation.IsEnabled,
                    Type = remediation.Type,
                    WorkflowId = remediation.WorkflowId,
                    Id = remediation.Id
                },
                Storages = request.Storages,
                UserInfo = request.UserInfo,
                Remediations = request.Workflow.Remediations
            }, cancellationToken);

            if (importRemediationResponse.Result != HandlerResponse.ResultType.OK)
            {
                // The loop carries on after a failure, so the remaining remediations are still
                // attempted.
                Log.Error("Failed to add {HandlingType} {Type} for workflow {WorkflowId}: {ResponseMessage}",
                    remediation.HandlingType,
                    remediation.Type,
                    remediation.WorkflowId,
                    importRemediationResponse.ResponseMessage);
            }
        }

        // The log entry is built from the incoming import DTO rather than from the validated
        // entity. It is written whatever Execute returned.
        await _workflowLogService.LogAction(WorkflowConverter.ConvertToLogDto(request.Workflow), WorkflowLogAction.Import,
            executeResponse,request.UserInfo , cancellationToken);
        return executeResponse;
    }

    private async Task<ImportWorkflowCommandResponse> Execute(ImportWorkflowDto workflow, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        // An id that is already in the store fails the import before validation runs.
        var workflowFromStore = await _workflowCachedProvider.GetById(workflow.Id, cancellationToken);
        if (workflowFromStore != null)
        {
            return CreateErrorResponse("REST_API_MSG_IMPORT_SCAN_CONFIGURATION_FAILED",
                "We were unable to import the requested Workflow.");
        }

        var workflowImportResponse = await _mediator.Send(new WorkflowImportValidatorRequest()
        {
            Workflow = workflow
        }, cancellationToken);

        // Even an OK result is turned back when the validator returns no entity. In either case
        // the validator's result, key and message are passed through as they stand.
        if (workflowImportResponse.Result != HandlerResponse.ResultType.OK || workflowImportResponse.Workflow == null)
        {
            return new ImportWorkflowCommandResponse()
            {
                Result = workflowImportResponse.Result,
                ResponseKey = workflowImportResponse.ResponseKey,
                ResponseMessage = workflowImportResponse.ResponseMessage
            };
        }

        // A default-type workflow is demoted when a default exists, then added below like any
        // other.
        if (workflowImportResponse.Workflow.Type == WorkflowType.Default)
        {
            // The demotion happens before the rename and the add, so the added entity already
            // carries its final type.
            await HandleDefaultWorkflowType(workflowImportResponse.Workflow, cancellationToken);
        }

        var workflows = await _workflowRepository.GetAll(cancellationToken);
        
        // The renaming helper gets the validated entity and every stored workflow before the add,
        // so any change it makes to the entity is what gets stored.
        WorkflowExtensions.RenameWorkflowIfItExists(workflowImportResponse.Workflow, workflows);
        
        var result = await _workflowCachedProvider.ExecuteAddCommand(workflowImportResponse.Workflow, cancellationToken);
        if (!result)
        {
            // This case returns the same key and message as the duplicate-id case, so the response
            // does not tell the two apart.
            return CreateErrorResponse("REST_API_MSG_IMPORT_SCAN_CONFIGURATION_FAILED",
                "We were unable to import the requested Workflow.");
        }
        
        return new ImportWorkflowCommandResponse
        {
            Result = HandlerResponse.ResultType.OK,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS",
        };
    }

    /// <summary>
    /// Demotes an imported default to Standard when a default already exists, keeping at most one
    /// default.
    /// </summary>
    private async Task HandleDefaultWorkflowType(Workflow workflow,
        CancellationToken cancellationToken)
    {
        // Only the existence of a current default matters; its id is not compared. For example, if
        // workflow X is the stored default, an imported Default becomes Standard and X stays
        // default. With no stored default, the imported workflow stays Default.
        var currentDefaultWorkflow = await _workflowRepository.GetDefault(cancellationToken);
        if (currentDefaultWorkflow != null)
        {
            workflow.Type = WorkflowType.Standard;
        }
    }

    private static ImportWorkflowCommandResponse CreateErrorResponse(string responseKey, string responseMessage)
    {
        return new ImportWorkflowCommandResponse()
        {
            Result = HandlerResponse.ResultType.FAILED,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }
}
