/*
 * Handles a scan pool update by publishing an update event with the pool id, new data, current
 * tenant and user, then mapping the RPC reply to a handler response. Success and failure responses
 * both carry the whole reply serialized as JSON; only a failure also forwards the reply's message,
 * key and message parameters.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class UpdateScanPoolValidationPipeline
    : IUpdateScanPoolValidationPipeline
{
    private readonly IEventBusService _eventbusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public UpdateScanPoolValidationPipeline(IEventBusService eventbusService,
        IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// The token is checked once up front; any later cancellation is left to the event bus call.
    /// </summary>
    public async Task<UpdateScanPoolValidationPipelineResponse> Handle(UpdateScanPoolValidationPipelineRequest request,
        CancellationToken cancellationToken)
    {
        // cancellation token
        cancellationToken.ThrowIfCancellationRequested();

        var updateScanPoolResult = await _eventbusService.PublishUpdateScanPoolEvent(new UpdateScanPoolEvent
        {
            ScanPoolId = request.ScanPoolId,
            ScanPool = request.ScanPool,
            TenantId = _eventBusTenantProvider.TenantId,
            UserInfo = request.UserInfo
        }, cancellationToken);

        // Any result other than Success, not just an explicit failure, yields a Failure response.
        return updateScanPoolResult.Result == RpcResponse.ResultType.Success
            ? new UpdateScanPoolValidationPipelineResponse
            {
                Result = HandlerResponse.ResultType.Success,
                ScanPoolResponse = JsonSerializer.Serialize(updateScanPoolResult)
            }
            : new UpdateScanPoolValidationPipelineResponse
            {
                Result = HandlerResponse.ResultType.Failure,
                ResponseMessage = updateScanPoolResult.ResponseMessage,
                ResponseKey = updateScanPoolResult.ResponseKey,
                ResponseMessageParams = updateScanPoolResult.ResponseMessageParams,
                ScanPoolResponse = JsonSerializer.Serialize(updateScanPoolResult)
            };
    }
}
