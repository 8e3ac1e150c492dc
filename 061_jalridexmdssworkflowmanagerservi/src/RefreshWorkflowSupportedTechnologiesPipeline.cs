/*
 * Recomputes which scanning technologies a workflow supports and stores the result. Handle loads
 * the workflow through the mediator, takes its first rule, and gathers the scan instances of its
 * primary pool and any failover pool from the cached provider. If the primary pool's type is
 * MDCloud, all four technologies are written as Unknown. Otherwise every instance is queried in
 * parallel and the statuses are combined per technology, with the update sent only when they
 * changed. Any failure returns early with the failing handler's result, message and key.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.scanning;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// MediatR pipeline handler; the mediator and status helper are null-checked at construction, while
/// the cached scan pool provider is used directly as the primary-constructor parameter.
/// </summary>
internal sealed class RefreshWorkflowSupportedTechnologiesPipeline(IMediator mediator, ITechnologiesStatusHelper technologiesStatusHelper, IReadCachedProvider<ScanPoolDto> scanPoolCachedProvider) : IRefreshWorkflowSupportedTechnologiesPipeline
{
    private readonly IMediator _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

    private readonly ITechnologiesStatusHelper _technologiesStatusHelper = technologiesStatusHelper ?? throw new ArgumentNullException(nameof(technologiesStatusHelper));

    public async Task<RefreshWorkflowSupportedTechnologiesPipelineResponse> Handle(RefreshWorkflowSupportedTechnologiesPipelineRequest request, CancellationToken cancellationToken)
    {
        // Throws before any lookup is made if the caller has already cancelled.
        cancellationToken.ThrowIfCancellationRequested();

        var workflowResponse = await _mediator.Send(new GetSingleWorkflowQueryRequest { SingleWorkflowFilter = new SingleWorkflowFilter { WorkflowId = request.WorkflowId } }, cancellationToken);

        // A non-Ok result or a missing workflow is passed back with the query's own result,
        // message and key, and no Workflow.
        if (workflowResponse.Result != HandlerResponse.ResultType.Ok || workflowResponse.Workflow == null)
        {
            return ConvertErrorResponse(workflowResponse);
        }

        // Only the first rule is used; a null or empty rule list yields null here and ends in the
        // NotFound response below.
        var workflowRule = workflowResponse.Workflow.Rules?.FirstOrDefault();

        if (string.IsNullOrWhiteSpace(workflowRule))
        {
            return new RefreshWorkflowSupportedTechnologiesPipelineResponse
            {
                Result = HandlerResponse.ResultType.NotFound,
                ResponseMessage = "We were unable to retrieve the Workflow Rule. It could not be found.",
                ResponseKey = "REST_API_MSG_WORKFLOW_RULE_NOT_FOUND",
            };
        }

        // When Success is false only the response is set; when true, the instances and pool type
        // are set instead.
        var (scanInstanceSuccess, scanInstanceResponse, scanInstances, scanPoolType) = await GetScanInstances(workflowResponse.Workflow, cancellationToken);

        // If the GetScanInstances was not successful, it will return it's own response, returning it here.
        if (!scanInstanceSuccess)
        {
            return scanInstanceResponse!;
        }

        // If the scan pool is an MDCloud pool, the technologies are marked as unknown.
        if (scanPoolType is ScanInstanceTypeDto.MDCloud)
        {
            return await RefreshMdCloudTechnologies(workflowResponse.Workflow, cancellationToken);
        }

        // If the scan pool is an MDCore, we are going to go to all the scan instances to get the list of technologies for this workflow.
        return await RefreshMdCoreTechnologies(workflowResponse.Workflow, scanInstances!, workflowRule, cancellationToken);
    }

    /// <summary>
    /// Always sends the update, even if the stored statuses are already Unknown, unlike the MdCore
    /// path.
    /// </summary>
    private async Task<RefreshWorkflowSupportedTechnologiesPipelineResponse> RefreshMdCloudTechnologies(WorkflowDto workflow, CancellationToken cancellationToken)
    {
        var technologies = new WorkflowSupportedTechnologies
        {
            Dlp = new SupportedTechnology { Status = TechnologyStatus.Unknown },
            DeepCdr = new SupportedTechnology { Status = TechnologyStatus.Unknown },
            SandBox = new SupportedTechnology { Status = TechnologyStatus.Unknown },
            Metascan = new SupportedTechnology { Status = TechnologyStatus.Unknown },
        };

        var updateTechCommandResponse = await _mediator.Send(new UpdateWorkflowSupportedTechnologiesCommandRequest
        {
            WorkflowId = workflow.Id,
            SupportedTechnologies = technologies,
        }, cancellationToken);

        if (updateTechCommandResponse.Result != HandlerResponse.ResultType.Ok)
        {
            // On a failed update the workflow is left unchanged and the update's result, message
            // and key are returned.
            return FromHandlerResponse(updateTechCommandResponse);
        }

        // Mirrors the stored values onto the workflow instance that is returned, so the caller
        // sees them without reloading.
        workflow.WorkflowSupportedTechnologies = WorkflowSupportedTechnologiesConverter.ConvertToDto(technologies);

        return new RefreshWorkflowSupportedTechnologiesPipelineResponse
        {
            Result = HandlerResponse.ResultType.Ok,
            Workflow = workflow,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS",
        };
    }

    private async Task<RefreshWorkflowSupportedTechnologiesPipelineResponse> RefreshMdCoreTechnologies(WorkflowDto workflow, IEnumerable<ScanInstanceDto> scanInstances, string workflowRule, CancellationToken cancellationToken)
    {
        // One request per instance, primary and failover alike, all started together; results come
        // back in instance order. For example, two primary instances plus one failover instance
        // give three requests.
        var responses = await Task.WhenAll(scanInstances.Select(scanInstance => _mediator.Send(new GetMdCoreInstanceTechnologiesCommandRequest
        {
            WorkflowRule = workflowRule,
            ScanInstanceUrl = scanInstance.Url,
            ScanInstanceApiKey = scanInstance.ApiKey,
        }, cancellationToken)));

        WorkflowSupportedTechnologiesDto technologies;

        // One failed or empty instance makes all four technologies Unknown, even if every other
        // instance answered; e.g. with three instances and one Failed, nothing is aggregated. This
        // check also means the else branch only reads non-null Technologies.
        if (responses.Any(r => r.Result != HandlerResponse.ResultType.Ok || r.Technologies == null))
        {
            technologies = new WorkflowSupportedTechnologiesDto
            {
                DeepCdr = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
                Dlp = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
                SandBox = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
                Metascan = new SupportedTechnologyDto { Status = TechnologyStatusDto.Unknown },
            };
        }
        else
        {
            // Each technology's statuses across all instances go to the helper as one list. With
            // no instances at all, this branch runs and the helper receives empty lists.
            technologies = new WorkflowSupportedTechnologiesDto
            {
                Dlp = new SupportedTechnologyDto { Status = _technologiesStatusHelper.AggregateStatus(responses.Select(r => r.Technologies!.Dlp.Status).ToList()) },
                DeepCdr = new SupportedTechnologyDto { Status = _technologiesStatusHelper.AggregateStatus(responses.Select(r => r.Technologies!.DeepCdr.Status).ToList()) },
                SandBox = new SupportedTechnologyDto { Status = _technologiesStatusHelper.AggregateStatus(responses.Select(r => r.Technologies!.SandBox.Status).ToList()) },
                Metascan = new SupportedTechnologyDto { Status = _technologiesStatusHelper.AggregateStatus(responses.Select(r => r.Technologies!.Metascan.Status).ToList()) },
            };
        }

        // Skips the write when every status already matches; a workflow with no stored set always
        // gets written.
        if (!AreEquals(workflow.WorkflowSupportedTechnologies, technologies))
        {
            var updateTechCommandResponse = await _mediator.Send(new UpdateWorkflowSupportedTechnologiesCommandRequest
            {
                WorkflowId = workflow.Id,
                SupportedTechnologies = WorkflowSupportedTechnologiesConverter.ConvertToEntity(technologies),
            }, cancellationToken);

            if (updateTechCommandResponse.Result != HandlerResponse.ResultType.Ok)
            {
                return FromHandlerResponse(updateTechCommandResponse);
            }

            // Updated only after a successful write, so a failed update leaves the returned
            // workflow's old set in place.
            workflow.WorkflowSupportedTechnologies = technologies;
        }

        return new RefreshWorkflowSupportedTechnologiesPipelineResponse
        {
            Result = HandlerResponse.ResultType.Ok,
            Workflow = workflow,
            ResponseMessage = "Successful request",
            ResponseKey = "REST_API_MSG_SUCCESS",
        };
    }

    /// <summary>
    /// Resolves the instances to query; the pool type always comes from the primary pool.
    /// </summary>
    private async Task<(bool Success, RefreshWorkflowSupportedTechnologiesPipelineResponse? Response, IEnumerable<ScanInstanceDto>? ScanInstances, ScanInstanceTypeDto? ScanPoolType)> GetScanInstances(WorkflowDto workflow, CancellationToken cancellationToken)
    {
        // A null ScanPoolId is still looked up rather than rejected here; a null pool or null
        // instance list leads to the Failed response.
        var scanPoolResponse = await scanPoolCachedProvider.GetById(workflow.ScanPoolId ?? string.Empty, cancellationToken);

        if (scanPoolResponse == null || scanPoolResponse.ScanInstances == null)
        {
            return (false, new RefreshWorkflowSupportedTechnologiesPipelineResponse
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_VALIDATE_SCAN_CONFIGURATION_FAILED_INVALID_SCAN_POOL",
                ResponseMessage = "We were unable to validate the provided Workflow. Not all the Scan Instances in the initial or failover Scan Pool could be validated.",
            }, null, null); // This is never hit, since there is validation when creating a Workflow that all the Scan Pools can be retrieved and they have 1 or more Scan Instances.
        }

        // Copy the list of scan instances from the scan pool, so the cached list is not modified.
        var scanInstances = scanPoolResponse.ScanInstances.ToList();

        // Failover instances are appended after the primary ones; a missing failover pool or
        // instance list is skipped without error.
        if (workflow.FailOverScanPoolId != null)
        {
            var failOverScanPoolResponse = await scanPoolCachedProvider.GetById(workflow.FailOverScanPoolId, cancellationToken);

            if (failOverScanPoolResponse != null && failOverScanPoolResponse.ScanInstances != null)
            {
                scanInstances.AddRange(failOverScanPoolResponse.ScanInstances);
            }
        }

        return (true, null, scanInstances, scanPoolResponse.ScanPoolType);
    }

    /// <summary>
    /// Compares only the four statuses; a null stored set counts as different so the first refresh
    /// persists.
    /// </summary>
    private static bool AreEquals(WorkflowSupportedTechnologiesDto? oldTechnologies, WorkflowSupportedTechnologiesDto newTechnologies)
    {
        if (oldTechnologies == null)
        {
            return false;
        }

        return oldTechnologies.Dlp.Status == newTechnologies.Dlp.Status &&
               oldTechnologies.DeepCdr.Status == newTechnologies.DeepCdr.Status &&
               oldTechnologies.Metascan.Status == newTechnologies.Metascan.Status &&
               oldTechnologies.SandBox.Status == newTechnologies.SandBox.Status;
    }

    /// <summary>
    /// Copies only result, message and key from the query response; Workflow stays null.
    /// </summary>
    private static RefreshWorkflowSupportedTechnologiesPipelineResponse ConvertErrorResponse(HandlerResponse handlerResponse)
    {
        return new RefreshWorkflowSupportedTechnologiesPipelineResponse
        {
            Result = handlerResponse.Result,
            ResponseMessage = handlerResponse.ResponseMessage,
            ResponseKey = handlerResponse.ResponseKey,
        };
    }

    /// <summary>
    /// Same copy as ConvertErrorResponse, used for failed update commands.
    /// </summary>
    private static RefreshWorkflowSupportedTechnologiesPipelineResponse FromHandlerResponse(HandlerResponse response)
    {
        return new RefreshWorkflowSupportedTechnologiesPipelineResponse
        {
            Result = response.Result,
            ResponseMessage = response.ResponseMessage,
            ResponseKey = response.ResponseKey,
        };
    }
}
