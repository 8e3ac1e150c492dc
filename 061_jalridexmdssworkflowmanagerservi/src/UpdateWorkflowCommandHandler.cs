using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.database.utility;
using jalridex.mdcs.common;
using jalridex.mdcs.common.Logging;

namespace jalridex.mdss.workflowmanager.service;

internal partial class UpdateWorkflowCommandHandler : IRequestHandler<UpdateWorkflowCommandRequest, UpdateWorkflowCommandResponse>
{
    private readonly IMediator _mediator;
    private readonly IWorkflowLogService _logService;
    private readonly IExtendedCachedProvider<WorkflowCacheDto, Workflow> _workflowCachedProvider;
    private readonly IFiltersRepository _filtersRepository;

    public UpdateWorkflowCommandHandler(
        ICachedProviderFactory cachedProviderFactory,
        IMediator mediator,
        IWorkflowLogService workflowLogService,
        IFiltersRepository filtersRepository)
    {
        _mediator = mediator;
        _logService = workflowLogService;
        _workflowCachedProvider = cachedProviderFactory.CreateWorkflowCachedProvider();
        _filtersRepository = filtersRepository ?? throw new ArgumentNullException(nameof(filtersRepository));
    }

    /// <summary>
    /// Checks run cheapest first: pool pair, then existence, then running scans, and the action is
    /// logged even when the update fails.
    /// </summary>
    public async Task<UpdateWorkflowCommandResponse> Handle(
        UpdateWorkflowCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null failover pool is allowed; only an identical non-null pair is rejected, compared
        // case-sensitively.
        if (request.Workflow.FailOverScanPoolId != null && string.Equals(request.Workflow.ScanPoolId,
                request.Workflow.FailOverScanPoolId, StringComparison.Ordinal))
        {
            return new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_WORKFLOW_SAME_MAIN_FAILOVER_POOL",
                ResponseMessage = "The primary and failover pools must be distinct. Please select a different failover pool"
            };
        }

        var workflowCacheDto = await _workflowCachedProvider.GetById(request.Id, cancellationToken);
        if (workflowCacheDto == null)
        {
            return new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "We were unable to retrieve the workflow. It could not be found.",
                ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_CONFIGURATION_NOT_FOUND"
            };
        }

        // Any non-success from the scan-in-progress check is passed through unchanged, message
        // parameters included.
        var scanPoolInProgressResponse = await _mediator.Send(
            new WorkflowScanInProgressValidatorRequest() {WorkflowId = request.Id }, cancellationToken);
        if (scanPoolInProgressResponse.Result != HandlerResponse.ResultType.Success)
        {
            return new UpdateWorkflowCommandResponse
            {
                Result = scanPoolInProgressResponse.Result,
                ResponseMessage = scanPoolInProgressResponse.ResponseMessage,
                ResponseKey = scanPoolInProgressResponse.ResponseKey,
                ResponseMessageParams = scanPoolInProgressResponse.ResponseMessageParams
            };
        }

        var updateCommandResponse = await Execute(request, workflowCacheDto, cancellationToken);
        // The log records the merged workflow, not just the fields sent in the request.
        var loggedWorkflow = WorkflowConverter.Convert(request.Workflow, workflowCacheDto);
        await _logService.LogAction(WorkflowConverter.ConvertToLogDto(loggedWorkflow), WorkflowLogAction.Update,
            updateCommandResponse, request.UserInfo, cancellationToken);

        return updateCommandResponse;
    }

    /// <summary>
    /// Validates the merged workflow unless only the name changes, then writes filters and workflow
    /// as separate updates.
    /// </summary>
    private async Task<UpdateWorkflowCommandResponse> Execute(
        UpdateWorkflowCommandRequest request,
        WorkflowCacheDto workflowCacheDto,
        CancellationToken cancellationToken)
    {
        var updatedWorkflow = WorkflowConverter.Convert(request.Workflow, workflowCacheDto);
        // A rename alone skips full validation, so renaming still works for a workflow whose
        // stored settings would fail it.
        if (!IsOnlyNameUpdate(request.Workflow))
        {
            var validationResponse = await _mediator.Send(
                new WorkflowValidatorRequest() { Workflow = updatedWorkflow }, cancellationToken);

            if (validationResponse.Result != HandlerResponse.ResultType.Success)
            {
                return new UpdateWorkflowCommandResponse
                {
                    Result = validationResponse.Result,
                    ResponseMessage = validationResponse.ResponseMessage,
                    ResponseKey = validationResponse.ResponseKey
                };
            }
        }

        var updateDefinitions = GetUpdateDefinitions(request.Workflow);

        // A request with no updatable fields is an error rather than a no-op success.
        if (!updateDefinitions.status)
        {
            return new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage =
                    "We couldn't update the workflow. Make sure you include the fields to be updated.",
                ResponseKey = "REST_API_MSG_MISS_UPDATE_SCAN_CONFIGURATION_FAILED"
            };
        }

        // Stays true when no filters were sent, so success then depends only on the workflow
        // write.
        var resultUpdateFilters = true;
        if (request.Workflow.Filters != null)
        {
            resultUpdateFilters = await _filtersRepository.Update(updatedWorkflow.Filters.Id,
                updateDefinitions.filterUpdateDefinition, cancellationToken);
        }

        // This write still runs if the filter update failed; the two are not rolled back together.
        var resultUpdateWorkflow = await _workflowCachedProvider.ExecuteUpdateCommand(request.Id,
            updateDefinitions.workflowUpdateDefinition, cancellationToken);

        return resultUpdateFilters && resultUpdateWorkflow
            ? new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            }
            : GetUpdateFailedResponse();
    }

    private static UpdateWorkflowCommandResponse GetUpdateFailedResponse()
    {
        return new UpdateWorkflowCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseMessage = "We were unable to update the workflow.",
            ResponseKey = "REST_API_MSG_UPDATE_SCAN_CONFIGURATION_FAILED"
        };
    }

    /// <summary>
    /// True only for a non-blank name with every other field absent; an empty rules list counts as
    /// absent.
    /// </summary>
    private static bool IsOnlyNameUpdate(UpdateWorkflowDto workflow)
    {
        return !string.IsNullOrWhiteSpace(workflow.Name) &&
               string.IsNullOrWhiteSpace(workflow.ScanPoolId) &&
               workflow.FailOverDisabled == null &&
               workflow.FailOverScanPoolId == null &&
               (workflow.Rules == null || !workflow.Rules.Any()) &&
               workflow.Filters == null &&
               workflow.FileDefinition == null;
    }

    /// <summary>
    /// Expects FileDefinition and its ConfigurableBlockingStrategy to be non-null.
    /// </summary>
    private static FileDefinition BuildFileDefinition(UpdateWorkflowDto workflow)
    {
        return new FileDefinition
        {
            BlockingStrategy = workflow.FileDefinition.BlockingStrategy,
            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategy
            {
                ShouldTreatFilesWithVulnerabilitiesAsBlocked = workflow.FileDefinition
                    .ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked,
                ShouldTreatFilesWithSensitiveDataAsBlocked = workflow.FileDefinition
                    .ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked
            }
        };
    }
}
