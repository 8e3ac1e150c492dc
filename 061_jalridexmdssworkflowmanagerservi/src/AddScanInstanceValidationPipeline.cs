namespace jalridex.mdss.workflowmanager.service;

using System.Diagnostics.CodeAnalysis;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

/// <summary>
/// Validation Pipeline for AddScanInstance operations.
/// Validates scan engine connection and publishes AddScanInstanceEvent to Workflow Manager via Event Bus.
/// </summary>
internal sealed class AddScanInstanceValidationPipeline : IAddScanInstanceValidationPipeline
{
    private readonly IMediator _mediator;
    private readonly IEventBusService _eventbusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public AddScanInstanceValidationPipeline(IMediator mediator, IEventBusService eventbusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _mediator = mediator;
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// Handles the AddScanInstance validation pipeline by validating the scan engine connection,
    /// publishing an AddScanInstanceEvent to the Workflow Manager service, and returning the result.
    /// </summary>
    /// <param name="request">The AddScanInstance validation pipeline request containing scan instance details and user info.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the valdation and RPC call tp complete</param>
    public async Task<AddScanInstanceValidationPipelineResponse> Handle(AddScanInstanceValidationPipelineRequest request, CancellationToken cancellationToken)
    {
        // Checked before any work starts, so a request cancelled while queued never reaches the
        // connection check or the bus.
        cancellationToken.ThrowIfCancellationRequested();

        // 1. Validate the scan engine client connection
        var response = await _mediator.Send(new ScanInstanceValidatorRequest() { ScanInstance = request.ScanInstance }, cancellationToken);
        // Any result other than Success stops the add here, so nothing is published for a scan
        // engine that failed the connection check.
        if (response.Result != HandlerResponse.ResultType.Success)
        { 
            // The validator's result, message, key, parameters and exception are passed through
            // unchanged, so callers see a NotFound or Error exactly as the validator reported it.
            return new AddScanInstanceValidationPipelineResponse() { Result = response.Result, ResponseMessage = response.ResponseMessage, ResponseKey = response.ResponseKey, Exception = response.Exception, ResponseMessageParams = response.ResponseMessageParams, };
        }
        // 2. Publish the AddScanInstanceEvent to the Workflow Manager
        var rpcResponse = await _eventbusService.PublishAddScanInstanceEvent(
            new AddScanInstanceEvent() { ScanInstance = request.ScanInstance, TenantId = _eventBusTenantProvider.TenantId, UserInfo = request.UserInfo, },
            cancellationToken);

        // 3. Validate rpc response from Workflow Manager and return result
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            // Every non-Success bus reply is reported as Error, whatever the reply's own result
            // type was, with its message fields copied for display.
            return new AddScanInstanceValidationPipelineResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = rpcResponse.ResponseMessage,
                ResponseKey = rpcResponse.ResponseKey,
                ResponseMessageParams = rpcResponse.ResponseMessageParams,
                ScanInstanceResponse = System.Text.Json.JsonSerializer.Serialize(rpcResponse),
            };
        }

        // On success only the serialized reply is returned; message, key and parameters are left
        // unset.
        return new AddScanInstanceValidationPipelineResponse() { Result = HandlerResponse.ResultType.Success, ScanInstanceResponse = System.Text.Json.JsonSerializer.Serialize(rpcResponse), };
    }
}

/// <summary>
/// Request for AddScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddScanInstanceValidationPipelineRequest : IRequest<AddScanInstanceValidationPipelineResponse>
{
    /// <summary>
    /// Gets the scan instance details to be added.
    /// </summary>
    public required jalridex.mdss.core.infrastructure.AddScanInstanceDto ScanInstance { get; init; }

    /// <summary>
    /// Gets or sets the user information associated with the scan instance addition request.
    /// </summary>
    public required UserInfo UserInfo { get; set; }
}

/// <summary> 
/// Response for AddScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AddScanInstanceValidationPipelineResponse : HandlerResponse
{
    /// <summary>
    /// Holds the whole bus reply as JSON, set on both the success and the error path, so callers
    /// can read the Workflow Manager's full answer.
    /// </summary>
    public string ScanInstanceResponse { get; init; }
}
