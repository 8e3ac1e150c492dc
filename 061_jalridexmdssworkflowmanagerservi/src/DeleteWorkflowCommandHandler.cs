/*
 * Deletes one workflow after a chain of checks and records the attempt in the workflow log. Handle
 * looks the workflow up through the cached provider. If it is absent, Handle returns NOT_FOUND
 * before anything is logged. Otherwise Execute runs its checks in a fixed order: a default-type
 * workflow is refused, the scan-in-progress validator is sent through the mediator, and the only
 * remaining workflow is refused. Only then is the delete command issued. Every response that
 * Execute produces, success or failure, is logged under the Delete action and returned unchanged.
 */
using jalridex.mdss.core.infrastructure;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;

namespace jalridex.mdss.workflowmanager.service;

internal class DeleteWorkflowCommandHandler : IRequestHandler<DeleteWorkflowCommandRequest, DeleteWorkflowCommandResponse>
{
    private IWorkflowLogService _workflowLogService;
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IMediator _mediator;

    public DeleteWorkflowCommandHandler(ICachedProviderFactory cachedProviderFactory, IWorkflowRepository workflowRepository, IWorkflowLogService workflowLogService, IMediator mediator)
    {
        _workflowLogService = workflowLogService;
        _mediator = mediator;
        // The provider is built once per handler instance and serves both the existence lookup and
        // the delete command.
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _workflowRepository = workflowRepository ?? throw new ArgumentNullException(nameof(workflowRepository));
    }

    public async Task<DeleteWorkflowCommandResponse> Handle(DeleteWorkflowCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The lookup goes through the cached provider, not the repository. A null result ends the
        // request here, so a missing workflow never reaches the log.
        var workflow = await _workflowCachedProvider.GetById(request.WorkflowId, cancellationToken);
        if (workflow == null)
        {
            return new DeleteWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.NOT_FOUND,
                ResponseMessage = "We were unable to retrieve the workflow. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND"
            };
        }

        var executeResponse = await Execute(request, workflow, cancellationToken);

        // The log entry is built from the workflow as read before deletion, so it still holds the
        // deleted workflow's data. Failed checks are logged here too.
        await _workflowLogService.LogAction(WorkflowConverter.ConvertToLogDto(workflow), WorkflowLogAction.Delete,
            executeResponse, request.UserInfo, cancellationToken);

        return executeResponse;
    }

    /// <summary>
    /// The first check that fails decides the response, and the delete runs only after all of them
    /// pass.
    /// </summary>
    private async Task<DeleteWorkflowCommandResponse> Execute(DeleteWorkflowCommandRequest request, WorkflowCacheDto workflow, CancellationToken cancellationToken)
    {
        // Validation #0001
        if (workflow.Type == WorkflowType.Default)
        {
            return new DeleteWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.FAILED,
                ResponseMessage = "This is the default workflow and cannot be deleted. Please assign another workflow as default before proceeding.",
                ResponseKey = "REST_API_MSG_DELETE_SCAN_CONFIGURATION_FAILED_DEFAULT_SCAN_CONFIGURATION"
            };
        }
        
        var validatorResponse = await _mediator.Send(new WorkflowScanInProgressValidatorRequest
        {
            WorkflowId = request.WorkflowId
        }, cancellationToken);
        // Result, message, key and message parameters are copied from the validator as they stand.
        // The caller therefore sees the validator's own result type, not a fixed FAILED.
        if (validatorResponse.Result != HandlerResponse.ResultType.OK)
        {
            return new DeleteWorkflowCommandResponse
            {
                Result = validatorResponse.Result,
                ResponseMessage = validatorResponse.ResponseMessage,
                ResponseKey = validatorResponse.ResponseKey,
                ResponseMessageParams = validatorResponse.ResponseMessageParams,
            };
        }
        
        // Validation #0002
        var workflows = await _workflowRepository.GetAll(cancellationToken);
        // A count of exactly one means the target is the only stored workflow. For example, with
        // two stored workflows the count is 2, this check passes and the delete proceeds.
        if (workflows.Count() == 1)
        {
            return new DeleteWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.FAILED,
                ResponseMessage = "We were unable to delete the workflow because it is the last one.",
                ResponseKey = "REST_API_MSG_DELETE_SCAN_CONFIGURATION_FAILED_LAST_SCAN_CONFIGURATION"
            };
        }
        
        var result = await _workflowCachedProvider.ExecuteDeleteCommand(request.WorkflowId, cancellationToken);
        // A false result from the delete command maps to the generic error key, with no further
        // detail.
        if (!result)
        {
            return new DeleteWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.FAILED,
                ResponseMessage = "An error occurred",
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            };
        }
        
        // Final
        return new DeleteWorkflowCommandResponse
        {
            Result = HandlerResponse.ResultType.OK,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS",
        };
    }
}
