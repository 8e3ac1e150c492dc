namespace jalridex.mdss.workflowmanager.service;

using System.Diagnostics.CodeAnalysis;

using MediatR;

using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;

/// <summary>
/// Validation Pipeline for ImportScanInstance operations.
/// Publishes ImportScanInstanceEvent to Workflow Manager via Event Bus.
/// </summary>
internal sealed class ImportScanInstanceValidationPipeline : IImportScanInstanceValidationPipeline
{
    private readonly IEventBusService _eventbusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public ImportScanInstanceValidationPipeline(IEventBusService eventbusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    /// <summary>
    /// Handles the ImportScanInstance validation pipeline by
    /// publishing an ImportScanInstanceEvent to the Workflow Manager service, and returning the result.
    /// </summary>
    /// <param name="request">The ImportScanInstance validation pipeline request containing scan instance details and user info.</param>
    /// <param name="cancellationToken">A cancellation token to observe while waiting for the RPC call tp complete</param>
    public async Task<ImportScanInstanceValidationPipelineResponse> Handle(ImportScanInstanceValidationPipelineRequest request, CancellationToken cancellationToken)
    {
        // Checked before publishing, so a cancelled request never sends an import event.
        cancellationToken.ThrowIfCancellationRequested();

        // 1. Publish the ImportScanInstanceEvent to the Workflow Manager
        var rpcResponse = await _eventbusService.PublishImportScanInstanceEvent(
            new ImportScanInstanceEvent() { ScanInstance = request.ScanInstance, TenantId = _eventBusTenantProvider.TenantId, UserInfo = request.UserInfo, },
            cancellationToken);

        // 2. Validate rpc response from Workflow Manager and return result
        if (rpcResponse.Result != RpcResponse.ResultType.Success)
        {
            // Every non-Success reply is mapped to Error; the message, key and parameters come
            // from the bus reply, and no Exception is set.
            return new ImportScanInstanceValidationPipelineResponse()
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseMessage = rpcResponse.ResponseMessage,
                ResponseKey = rpcResponse.ResponseKey,
                ResponseMessageParams = rpcResponse.ResponseMessageParams,
                ScanInstanceResponse = System.Text.Json.JsonSerializer.Serialize(rpcResponse),
            };
        }

        // On success only the serialized reply is returned.
        return new ImportScanInstanceValidationPipelineResponse() { Result = HandlerResponse.ResultType.Success, ScanInstanceResponse = System.Text.Json.JsonSerializer.Serialize(rpcResponse), };
    }
}

/// <summary>
/// Request for ImportScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ImportScanInstanceValidationPipelineRequest : IRequest<ImportScanInstanceValidationPipelineResponse>
{
    /// <summary>
    /// Gets the scan instance details to be imported.
    /// </summary>
    public required ImportScanInstanceDto ScanInstance { get; init; }

    /// <summary>
    /// Gets or sets the user information associated with the scan instance import request.
    /// </summary>
    public required UserInfo UserInfo { get; set; }
}

/// <summary> 
/// Response for ImportScanInstanceValidationPipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class ImportScanInstanceValidationPipelineResponse : HandlerResponse
{
    /// <summary>
    /// JSON form of the bus reply, present whether the import succeeded or failed.
    /// </summary>
    public string ScanInstanceResponse { get; init; }
}
