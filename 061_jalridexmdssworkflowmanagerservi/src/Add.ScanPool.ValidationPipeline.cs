/*
 * Publishes an add-scan-pool event on the event bus for the current tenant and turns the reply
 * into a handler response. The handler takes the scan pool DTO and user info from the request and
 * the tenant id from the tenant provider, then awaits the publish. Any non-success reply becomes a
 * Failed response that carries the reply's message, key and parameters. Both outcomes carry the
 * whole reply serialized to JSON in ScanPoolResponse.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class AddScanPoolValidationPipeline : IAddScanPoolValidationPipeline
{
    private IEventBusService _eventbusService;
    private IEventBusTenantProvider _eventBusTenantProvider;
    public AddScanPoolValidationPipeline(IEventBusService eventbusService, IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventbusService = eventbusService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<AddScanPoolValidationPipelineResponse> Handle(AddScanPoolValidationPipelineRequest request, CancellationToken cancellationToken)
    {
        // Stops before publishing when cancellation is already requested, so no event is sent for
        // a cancelled request.
        cancellationToken.ThrowIfCancellationRequested();

        var publisherResponse = await _eventbusService.PublishAddScanPoolEvent(new AddScanPoolEvent
        {
            ScanPool = request.ScanPool,
            TenantId = _eventBusTenantProvider.TenantId,
            UserInfo = request.UserInfo
        }, cancellationToken);

        // Every result other than the success value counts as failure, so the caller gets the
        // bus's own message and key rather than a generic one.
        if (publisherResponse.Result != RpcResponse.ResultType.Success)
        {
            return new AddScanPoolValidationPipelineResponse
            {
                Result = jalridex.mdcs.common.HandlerResponse.ResultType.Failed,
                ResponseMessage = publisherResponse.ResponseMessage,
                ResponseKey = publisherResponse.ResponseKey,
                ResponseMessageParams = publisherResponse.ResponseMessageParams,
                ScanPoolResponse = JsonSerializer.Serialize(publisherResponse)
            };
        }

        return new AddScanPoolValidationPipelineResponse
        {
            Result = jalridex.mdcs.common.HandlerResponse.ResultType.Success,
            ScanPoolResponse = JsonSerializer.Serialize(publisherResponse)
        };
    }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddScanPoolValidationPipelineRequest : IRequest<AddScanPoolValidationPipelineResponse>
{
    public required AddScanPoolDto ScanPool { get; init; }
    /// <summary>
    /// Passed through unchanged into the event; it may be null, but it must still be set because it
    /// is required.
    /// </summary>
    public required UserInfo? UserInfo { get; set; }
}

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class AddScanPoolValidationPipelineResponse : jalridex.mdcs.common.HandlerResponse
{
    /// <summary>
    /// JSON of the complete RPC reply, filled on both the success and the failure path.
    /// </summary>
    public string? ScanPoolResponse { get; init; }
}
