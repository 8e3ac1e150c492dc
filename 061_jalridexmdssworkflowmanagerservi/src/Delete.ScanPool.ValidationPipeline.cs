/*
 * Deletes a scan pool only when no workflow uses it. The handler first asks the mediator for
 * workflows filtered by the scan pool id. If any come back, it refuses with a fixed message and
 * key and publishes nothing. Otherwise it publishes a delete event stamped with the provider's
 * tenant id and maps the bus reply into a Succeeded or Failed response. Both mapped outcomes carry
 * the reply as JSON.
 */
using System.Text.Json;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class DeleteScanPoolValidationPipeline : IDeleteScanPoolValidationPipeline
{
    private IEventBusService _eventbusService;
    private IEventBusTenantProvider _eventBusTenantProvider;
    private IMediator _mediator;
    public DeleteScanPoolValidationPipeline(IEventBusService eventbusService, IEventBusTenantProvider eventBusTenantProvider, IMediator mediator)
    {
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
        _mediator = mediator;
    }

    public async Task<DeleteScanPoolValidationPipelineResponse> Handle(DeleteScanPoolValidationPipelineRequest request, CancellationToken cancellationToken)
    {
        // Checked once at entry; a cancellation after this point is left to the awaited calls that
        // receive the token.
        cancellationToken.ThrowIfCancellationRequested();

        var multiWorkflowResponse = await _mediator.Send(new GetMultipleWorkflowRequest
        {
            MultipleWorkflowsFilter = new MultipleWorkflowsFilter
            {
                ScanPoolId = request.ScanPoolId
            }
        }, cancellationToken);

        // A null list and an empty list both let the deletion go ahead; the result status of the
        // lookup itself is not consulted here.
        if (multiWorkflowResponse.Workflows != null && multiWorkflowResponse.Workflows.Any())
        {
            return new DeleteScanPoolValidationPipelineResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Failed,
                ResponseMessage = "We were unable to delete the requested Scan Pool because it is used by a Workflow.",
                ResponseKey = "REST_API_MSG_DELETE_SCAN_POOL_FAILED_IN_USE"
            };
        }

        // Publishing happens only after the in-use check, so a pool referenced by a workflow never
        // reaches the event bus.
        var publisherResponse = await _eventbusService.PublishDeleteScanPoolEvent(new DeleteScanPoolEvent
        {
            ScanPoolId = request.ScanPoolId,
            TenantId = _eventBusTenantProvider.TenantId,
            UserInfo = request.UserInfo
        }, cancellationToken);

        // Any reply other than Succeeded is reported as Failed with the bus's message, key and
        // parameters copied over.
        if (publisherResponse.Result != RpcResponse.ResultType.Succeeded)
        {
            return new DeleteScanPoolValidationPipelineResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Failed,
                ResponseMessage = publisherResponse.ResponseMessage,
                ResponseKey = publisherResponse.ResponseKey,
                ResponseMessageParams = publisherResponse.ResponseMessageParams,
                ScanPoolResponse = JsonSerializer.Serialize(publisherResponse)
            };
        }

        return new DeleteScanPoolValidationPipelineResponse
        {
            Result = jalridex.mdcs.common.HandlerResponse.ResultType.Succeeded,
            ScanPoolResponse = JsonSerializer.Serialize(publisherResponse)
        };
    }
}
