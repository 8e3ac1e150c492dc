namespace jalridex.mdss.workflowmanager.service;

using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

/// <summary>
/// Validation Pipeline for DeleteScanInstance operations.
/// </summary>
internal sealed class DeleteScanInstanceValidationPipeline : IDeleteScanInstanceValidationPipeline
{
    private readonly IEventBusService _eventbusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public DeleteScanInstanceValidationPipeline(IEventBusService eventbusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// Handles the delete scan instance validation pipeline.
    /// </summary>
    /// <param name="request">The request containing the scan instance ID to be deleted.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<DeleteScanInstanceValidationPipelineResponse> Handle(DeleteScanInstanceValidationPipelineRequest request, CancellationToken cancellationToken)
    {
        // Checked before publishing, so a cancelled request never sends a delete event to the bus.
        cancellationToken.ThrowIfCancellationRequested();

        // 1. Publish the DeleteScanInstanceEvent to the Workflow Manager
        var rpcResponse = await _eventbusService.PublishDeleteScanInstanceEvent(
            new DeleteScanInstanceEvent() { ScanInstanceId = request.ScanInstanceId, TenantId = _eventBusTenantProvider.TenantId, UserInfo = request.UserInfo, },
            cancellationToken);

        // 2. Validate rpc response from Workflow Manager and return result
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            // Any non-Success reply becomes Error here, and the serialized reply is still attached
            // so the caller keeps the Workflow Manager's details.
            return new DeleteScanInstanceValidationPipelineResponse() { Result = HandlerResponse.ResultType.Error, ResponseMessage = rpcResponse.ResponseMessage, ResponseKey = rpcResponse.ResponseKey,  ResponseMessageParams = rpcResponse.ResponseMessageParams, ScanInstanceResponse = JsonSerializer.Serialize(rpcResponse), };
        }

        // A successful delete carries only the serialized reply; no message or key is set.
        return new DeleteScanInstanceValidationPipelineResponse() { Result = HandlerResponse.ResultType.Success, ScanInstanceResponse = JsonSerializer.Serialize(rpcResponse), };
    }
}

/// <summary>
/// Request for DeleteScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteScanInstanceValidationPipelineRequest : IRequest<DeleteScanInstanceValidationPipelineResponse>
{
    /// <summary>
    /// Gets the ID of the scan instance to be deleted.
    /// </summary>
    public required string ScanInstanceId { get; init; }

    /// <summary>
    /// Gets or sets the user information associated with the scan instance deletion request.
    /// </summary>
    public required UserInfo UserInfo { get; set; }
}

/// <summary> 
/// Response for DeleteScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteScanInstanceValidationPipelineResponse : HandlerResponse
{
    /// <summary>
    /// JSON form of the bus reply, filled on both the success and the error path.
    /// </summary>
    public string ScanInstanceResponse { get; init; }
}
