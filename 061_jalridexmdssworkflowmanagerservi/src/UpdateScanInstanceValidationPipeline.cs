namespace jalridex.mdss.workflowmanager.service;

using System.Diagnostics.CodeAnalysis;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

/// <summary>
/// Validation Pipeline for UpdateScanInstance operations.
/// </summary>
internal sealed class UpdateScanInstanceValidationPipeline : IUpdateScanInstanceValidationPipeline
{
    private readonly IEventBusService _eventbusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IReadCachedProvider<ScanInstanceDto> _scanInstanceCachedProvider;
    private readonly IMediator _mediator;

    public UpdateScanInstanceValidationPipeline(IEventBusService eventbusService, IEventBusTenantProvider eventBusTenantProvider, IReadCachedProvider<ScanInstanceDto> scanInstanceCachedProvider, IMediator mediator)
    {
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
        _scanInstanceCachedProvider = scanInstanceCachedProvider;
        _mediator = mediator;
    }

    /// <summary>
    /// Handles the update scan instance validation pipeline.
    /// Validates the connection using the requested url, apikey, and timeout, taking the stored values from the database for those that are not given.
    /// </summary>
    /// <param name="request">The request containing update scan instance details.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    public async Task<UpdateScanInstanceValidationPipelineResponse> Handle(UpdateScanInstanceValidationPipelineRequest request, CancellationToken cancellationToken)
    {
        // Checked before the cache lookup, so a cancelled request does no reads and sends no
        // events.
        cancellationToken.ThrowIfCancellationRequested();

        // 1. Get the scan instance data from the database to fill in the values missing from the request
        var result = await _scanInstanceCachedProvider.GetById(request.ScanInstanceId, cancellationToken);
        // An unknown ID ends with NotFound before any connection check or publish, so no update
        // event is ever sent for a missing instance.
        if (result == null)
        {
            return new UpdateScanInstanceValidationPipelineResponse() { Result = HandlerResponse.ResultType.NotFound, ResponseMessage = "We were unable to retrieve the Scan Instance. It could not be found.", ResponseKey = "REST_API_MSG_UNABLE_TO_GET_SCAN_INSTANCE_NOT_FOUND" };
        }

        // 2. Validate the scan engine client connection
        var response = await _mediator.Send(
                                new ScanInstanceValidatorRequest()
                                {
                                    ScanInstance = new AddScanInstanceDto()
                                    {
                                        ScanPoolId = result.ScanPoolId,
                                        Url = !string.IsNullOrWhiteSpace(request.ScanInstance.Url) ? NormalizeUrl(request.ScanInstance.Url) : result.Url,
                                        ApiKey = request.ScanInstance.ApiKey ?? result.ApiKey,
                                        Timeout = request.ScanInstance.Timeout ?? result.Timeout,
                                        ScanInstanceType = result.ScanInstanceType,
                                    },
                                },
                                cancellationToken);

        // Only a successful connection test with the merged values lets the update reach the bus.
        if (response.Result != HandlerResponse.ResultType.Success)
        {
            // The validator's result and details are passed through unchanged.
            return new UpdateScanInstanceValidationPipelineResponse() { Result = response.Result, ResponseMessage = response.ResponseMessage, ResponseKey = response.ResponseKey, Exception = response.Exception, ResponseMessageParams = response.ResponseMessageParams, };
        }

        // 3. Publish the UpdateScanInstanceEvent to the Workflow Manager
        var rpcResponse = await _eventbusService.PublishUpdateScanInstanceEvent(
            new UpdateScanInstanceEvent() { ScanInstanceId = request.ScanInstanceId, ScanInstance = request.ScanInstance, TenantId = _eventBusTenantProvider.TenantId, UserInfo = request.UserInfo, },
            cancellationToken);

        // 4. Validate rpc response from Workflow Manager and return result
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            // Any non-Success bus reply is reported as Error along with the serialized reply.
            return new UpdateScanInstanceValidationPipelineResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = rpcResponse.ResponseMessage,
                ResponseKey = rpcResponse.ResponseKey,
                ResponseMessageParams = rpcResponse.ResponseMessageParams,
                ScanInstanceResponse = System.Text.Json.JsonSerializer.Serialize(rpcResponse),
            };
        }

        return new UpdateScanInstanceValidationPipelineResponse() { Result = HandlerResponse.ResultType.Success, ScanInstanceResponse = System.Text.Json.JsonSerializer.Serialize(rpcResponse), };
    }

    private static string NormalizeUrl(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return string.Empty;
        }

        // A URL that already ends in "/" is only lowercased, so no second slash is added.
        if (url.EndsWith('/'))
        {
            return url.ToLowerInvariant();
        }
        return url.ToLowerInvariant() + "/";
    }
}

/// <summary>
/// Request for UpdateScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateScanInstanceValidationPipelineRequest : IRequest<UpdateScanInstanceValidationPipelineResponse>
{
    /// <summary>
    ///  Gets the ID of the scan instance to be updated.
    /// </summary>
    public required string ScanInstanceId { get; init; }

    /// <summary>
    /// Gets the scan instance details to be updated.
    /// </summary>
    public required UpdateScanInstanceDto ScanInstance { get; init; }

    /// <summary>
    /// Gets or sets the user information associated with the scan instance update request.
    /// </summary>
    public required UserInfo UserInfo { get; set; }
}

/// <summary> 
/// Response for UpdateScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class UpdateScanInstanceValidationPipelineResponse : HandlerResponse
{
    /// <summary>
    /// JSON form of the bus reply; it is not set on the NotFound or validation-failure paths.
    /// </summary>
    public string ScanInstanceResponse { get; init; }
}
