/*
 * Refreshes the supported technologies of every workflow whose scan process flow is Inspection. It
 * fetches workflows through the mediator with an empty filter, then runs the per-workflow refresh
 * pipeline on each matching workflow, one at a time and in list order. If the fetch fails, its
 * result, key and message are returned unchanged. Otherwise every refresh runs even after one
 * fails, and the outcome is success only when all of them succeed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class RefreshAllWorkflowsSupportedTechnologiesPipeline : IRefreshAllWorkflowsSupportedTechnologiesPipeline
{
    private readonly IMediator _mediator;
    private readonly IRefreshWorkflowSupportedTechnologiesPipeline _pipeline;

    public RefreshAllWorkflowsSupportedTechnologiesPipeline(IMediator mediator,
        IRefreshWorkflowSupportedTechnologiesPipeline refreshWorkflowSupportedTechnologiesPipeline)
    {
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _pipeline = refreshWorkflowSupportedTechnologiesPipeline ?? throw new ArgumentNullException(nameof(refreshWorkflowSupportedTechnologiesPipeline));
    }

    public async Task<RefreshAllWorkflowsSupportedTechnologiesPipelineResponse> Handle(
        RefreshAllWorkflowsSupportedTechnologiesPipelineRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The filter object is created with no values set, so which workflows come back is decided
        // by the GetMultipleWorkflowRequest handler.
        var getAllActiveWorkflowsResponse =
            await _mediator.Send(new GetMultipleWorkflowRequest { MultipleWorkflowsFilter = new MultipleWorkflowsFilter() }, cancellationToken);
        // A null workflow list is treated like a failed fetch, but its result is passed through,
        // so it can still be Success.
        if (getAllActiveWorkflowsResponse.Result != HandlerResponse.ResultType.Success || getAllActiveWorkflowsResponse.Workflows == null)
        {
            return new RefreshAllWorkflowsSupportedTechnologiesPipelineResponse
            {
                Result = getAllActiveWorkflowsResponse.Result,
                ResponseKey = getAllActiveWorkflowsResponse.ResponseKey,
                ResponseMessage = getAllActiveWorkflowsResponse.ResponseMessage
            };
        }

        var responses = new List<RefreshWorkflowSupportedTechnologiesPipelineResponse>();
        foreach (var workflow in getAllActiveWorkflowsResponse.Workflows?.Where(o =>
                     o.ScanProcessFlow == ScanProcessFlowDto.Inspection))
        {
            // Each refresh is awaited before the next one starts, so the refreshes never overlap.
            var response = await _pipeline.Handle(new RefreshWorkflowSupportedTechnologiesPipelineRequest
            {
                WorkflowId = workflow.Id
            }, cancellationToken);
            responses.Add(response);
        }

        // When no workflow has the Inspection flow, this list is empty and the method falls
        // through to success.
        var errorResponses = responses.Where(r => r.Result != HandlerResponse.ResultType.Success).ToList();
        if (errorResponses.Count > 0)
        {
            var failedResponse = new RefreshAllWorkflowsSupportedTechnologiesPipelineResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };

            // Failed responses without a Workflow are skipped. For example, two failures where one
            // has a null Workflow yield a single id, and the string can even be empty while the
            // result is Error.
            var workflowIds = string.Join(", ", errorResponses
                .Where(x => x?.Workflow != null)
                .Select(x => x.Workflow.Id)
                .ToList());

            failedResponse.ResponseMessageParams.Add("workflowIds", workflowIds);

            return failedResponse;
        }

        return new RefreshAllWorkflowsSupportedTechnologiesPipelineResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ResponseKey = "REST_API_MSG_SUCCESS",
            ResponseMessage = "Successful request"
        };
    }
}
