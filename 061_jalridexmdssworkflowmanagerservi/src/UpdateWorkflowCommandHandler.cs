/*
 * Applies a partial update to a stored workflow. Handle rejects a request whose primary and
 * failover pool ids match, loads the current workflow from the cached provider, and asks the
 * mediator whether a scan blocks the change. It then calls Execute and logs the attempt together
 * with Execute's response, whether that response is success or failure. Execute merges the request
 * over the cached copy and validates the merged workflow unless only the name changes. It then
 * builds set-property expressions and writes the filters and the workflow through two separate
 * calls. Requests rejected in Handle before Execute are not logged.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.database.common;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore.Query;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal partial class UpdateWorkflowCommandHandler : IRequestHandler<UpdateWorkflowCommandRequest, UpdateWorkflowCommandResponse>
{
    private readonly IMediator _mediator;
    private readonly IWorkflowLogService _logService;
    /// <summary>
    /// Created once from the factory. It serves both the lookup by id and the update command.
    /// </summary>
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

    public async Task<UpdateWorkflowCommandResponse> Handle(
        UpdateWorkflowCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Compares only the two ids carried by the request, ordinally and case-sensitively. A null
        // failover id skips the check.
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

        // A null result means no workflow has this id, and the request ends with NotFound.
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

        // Any non-Success result from the scan-in-progress validator is returned as is, including
        // its message parameters.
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
        // The logged workflow is the request merged over the cached copy taken before the update,
        // not a fresh read of the stored row.
        var loggedWorkflow = WorkflowConverter.Convert(request.Workflow, workflowCacheDto);
        await _logService.LogAction(WorkflowConverter.ConvertToLogDto(loggedWorkflow), WorkflowLogAction.Update,
            updateCommandResponse, request.UserInfo, cancellationToken);

        return updateCommandResponse;
    }

    private async Task<UpdateWorkflowCommandResponse> Execute(
        UpdateWorkflowCommandRequest request,
        WorkflowCacheDto workflowCacheDto,
        CancellationToken cancellationToken)
    {
        // The merged workflow is what gets validated, and it also supplies the filters row id used
        // further down.
        var updatedWorkflow = WorkflowConverter.Convert(request.Workflow, workflowCacheDto);
        // Requests that change only the name skip the validator.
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

        // A status of false means the request set no field at all, so nothing is written.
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

        // Starts as true so that a request without filters does not fail the combined result.
        var resultUpdateFilters = true;
        if (request.Workflow.Filters != null)
        {
            // The filters write runs before the workflow write, and each reports its own success.
            resultUpdateFilters = await _filtersRepository.Update(updatedWorkflow.Filters.Id,
                updateDefinitions.filterUpdateDefinition, cancellationToken);
        }

        var resultUpdateWorkflow = await _workflowCachedProvider.ExecuteUpdateCommand(request.Id,
            updateDefinitions.workflowUpdateDefinition, cancellationToken);

        // Success requires both writes to report true. If either is false, the generic
        // update-failed response is returned.
        return resultUpdateFilters && resultUpdateWorkflow
            ? new UpdateWorkflowCommandResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ResponseMessage = "Successful request",
                ResponseKey = "REST_API_MSG_SUCCESS"
            }
            : GetUpdateFailedResponse();
    }

    /// <summary>
    /// Shared failure response for when either write reports false.
    /// </summary>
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
    /// Name must be non-blank and ScanPoolId, both failover fields, Rules, Filters and
    /// FileDefinition must be absent. Fields such as UserAgent or ScanIntervalDays do not affect
    /// the result. An empty Rules list counts as absent here, yet it is still written as an empty
    /// list later.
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
    /// One set-property call per field the request carries; status is false when it carries none.
    /// </summary>
    private static (bool status, Expression<Func<SetPropertyCalls<Filters>, SetPropertyCalls<Filters>>> filterUpdateDefinition,
        Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> workflowUpdateDefinition) GetUpdateDefinitions(UpdateWorkflowDto workflow)
    {
        // Both expressions start as identity lambdas, so a field left out of the request leaves
        // its column untouched.
        Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> workflowUpdate = calls => calls;
        Expression<Func<SetPropertyCalls<Filters>, SetPropertyCalls<Filters>>> filterUpdate = calls => calls;
        var status = false;
        // Each workflow field is merged into the running expression through Combine, and adding
        // any field sets status to true.
        void Add(Expression<Func<SetPropertyCalls<Workflow>, SetPropertyCalls<Workflow>>> update)
        {
            workflowUpdate = workflowUpdate.Combine(update);
            status = true;
        }

        // Each check is a null test, so an empty string is still written. Only a null value leaves
        // the column unchanged.
        if (workflow.Name != null) Add(calls => calls.SetProperty(w => w.Name, workflow.Name));
        if (workflow.ScanPoolId != null) Add(calls => calls.SetProperty(w => w.ScanPoolId, workflow.ScanPoolId));
        if (workflow.Rules != null)
        {
            // Typed as the mapped property, so the value is written through the column's jsonb
            // mapping instead of being cast from a text array.
            ICollection<string> rules = workflow.Rules.ToList();
            Add(calls => calls.SetProperty(w => w.Rules, rules));
        }
        if (workflow.UserAgent != null) Add(calls => calls.SetProperty(w => w.UserAgent, workflow.UserAgent));
        // FailOverDisabled set to true clears the failover pool and wins over any
        // FailOverScanPoolId in the same request. A false or null value falls through to the else
        // branch.
        if (workflow.FailOverDisabled == true) Add(calls => calls.SetProperty(w => w.FailOverScanPoolId, (string?)null));
        else if (workflow.FailOverScanPoolId != null) Add(calls => calls.SetProperty(w => w.FailOverScanPoolId, workflow.FailOverScanPoolId));
        if (workflow.FileDefinition != null)
        {
            // Built here, outside the lambda, so the expression captures a finished FileDefinition
            // object.
            var fileDefinition = BuildFileDefinition(workflow);
            Add(calls => calls.SetProperty(w => w.FileDefinition, fileDefinition));
        }
        if (workflow.ScanProcessFlow.HasValue) Add(calls => calls.SetProperty(w => w.ScanProcessFlow, workflow.ScanProcessFlow.Value));
        if (workflow.IsIdentityScanningEnabled.HasValue) Add(calls => calls.SetProperty(w => w.IsIdentityScanningEnabled, workflow.IsIdentityScanningEnabled.Value));
        // The cast to short? fixes the value type that SetProperty is called with.
        if (workflow.ScanIntervalDays.HasValue) Add(calls => calls.SetProperty(w => w.ScanIntervalDays, (short?)workflow.ScanIntervalDays));
        if (workflow.Filters != null)
        {
            var filters = workflow.Filters;
            // Assigned rather than combined, so all four filter bounds are overwritten together,
            // including any that are null in the request.
            filterUpdate = calls => calls
                .SetProperty(f => f.MinimumSize, filters.MinimumSize)
                .SetProperty(f => f.MaximumSize, filters.MaximumSize)
                .SetProperty(f => f.MinimumDateTime, filters.MinimumDateTime)
                .SetProperty(f => f.MaximumDateTime, filters.MaximumDateTime);
            status = true;
        }

        return (status, filterUpdate, workflowUpdate);
    }

    /// <summary>
    /// Copies the blocking strategy and both flags. FileDefinition.ConfigurableBlockingStrategy
    /// must be non-null, or the property access throws.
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
