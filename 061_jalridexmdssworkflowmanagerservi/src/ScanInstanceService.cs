/*
 * Answers workflow validation RPCs for scan instances. Start subscribes one handler, which opens a
 * tenant scope and collects every registered IWorkflowValidationOperationHandler keyed by
 * OperationType. It then routes the event to the handler for its operation. The add and delete
 * handlers deserialize the embedded JSON event, run the matching validation pipeline from the same
 * scope, and convert its HandlerResponse. The static helper builds the error responses and
 * performs that conversion.
 */
using MediatR;

using jalridex.mdcs.common;
using Microsoft.Extensions.DependencyInjection;

using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

using Serilog;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class ScanInstanceService(
    IEventBusService eventBusService,
    IServiceScopeFactory serviceScopeFactory) : IScanInstanceService
{
    /// <summary>
    /// Both dependencies are checked for null at construction, so a missing registration fails when
    /// the service is built rather than when the first event arrives.
    /// </summary>
    private readonly IEventBusService _eventBusService = eventBusService
        ?? throw new ArgumentNullException(nameof(eventBusService));
    private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory
        ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
    public async Task Start(CancellationToken cancellationToken)
    {
        await _eventBusService.SubscribeToWorkflowValidationScanInstanceEvent(WorkflowValidationScanInstanceEventHandler, cancellationToken);

    }

    private async Task<WorkflowValidationScanInstanceRpcResponse> WorkflowValidationScanInstanceEventHandler(
        WorkflowValidationScanInstanceEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);

        // The dictionary is built before the try, so two handlers registered with the same
        // OperationType make ToDictionary throw ArgumentException out of this method instead of
        // producing an error response.
        var handlers = scope.ServiceProvider.GetRequiredService<IEnumerable<IWorkflowValidationOperationHandler>>()
            .ToDictionary(h => h.OperationType);

        try
        {
            return handlers.TryGetValue(message.OperationType, out var handler)
                ? await handler.HandleAsync(message, scope, cancellationToken)
                : WorkflowValidationScanInstanceResponseHelper.UnknownOperationType(message.OperationType);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to process workflow validation for scan instance operation {OperationType}.",
                message.OperationType);

            return WorkflowValidationScanInstanceResponseHelper.ScanInstanceError();
        }
    }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for event handlers")]
internal sealed class AddScanInstanceValidationOperationHandler : IWorkflowValidationOperationHandler
{
    public ValidatedEventOperationType OperationType => ValidatedEventOperationType.Add;

    public async Task<WorkflowValidationScanInstanceRpcResponse> HandleAsync(
        WorkflowValidationScanInstanceEvent message, IServiceScope scope, CancellationToken cancellationToken)
    {
        // The pipeline comes from the caller's tenant scope, so its scoped dependencies belong to
        // the same tenant as the event.
        var pipeline = scope.ServiceProvider.GetRequiredService<IAddScanInstanceValidationPipeline>();

        var deserializedIpRequest = JsonParser<AddScanInstanceEvent>.Deserialize(message.ScanInstanceEvent);
        if (deserializedIpRequest == null)
        {
            // Only a null result is rejected here. The null argument serves solely to fix TEvent,
            // so the log names AddScanInstanceEvent.
            return WorkflowValidationScanInstanceResponseHelper.DeserializationFailed(deserializedIpRequest);
        }

        var handlerResponse = await pipeline.Handle(new AddScanInstanceValidationPipelineRequest
        {
            ScanInstance = deserializedIpRequest.ScanInstance,
            UserInfo = message.UserInfo
        }, cancellationToken);
        // The pipeline's ScanInstanceResponse string is passed through alongside the converted
        // result fields.
        return WorkflowValidationScanInstanceResponseHelper.ToRpcResponse(handlerResponse, handlerResponse.ScanInstanceResponse);
    }
}

[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for event handlers")]
internal sealed class DeleteScanInstanceValidationOperationHandler : IWorkflowValidationOperationHandler
{
    public ValidatedEventOperationType OperationType => ValidatedEventOperationType.Delete;

    public async Task<WorkflowValidationScanInstanceRpcResponse> HandleAsync(
        WorkflowValidationScanInstanceEvent message, IServiceScope scope, CancellationToken cancellationToken)
    {
        // Same flow as the add handler, but it resolves the delete pipeline and forwards only
        // ScanInstanceId from the deserialized event.
        var pipeline = scope.ServiceProvider.GetRequiredService<IDeleteScanInstanceValidationPipeline>();

        var deserializedIpRequest = JsonParser<DeleteScanInstanceEvent>.Deserialize(message.ScanInstanceEvent);
        if (deserializedIpRequest == null)
        {
            return WorkflowValidationScanInstanceResponseHelper.DeserializationFailed(deserializedIpRequest);
        }

        var handlerResponse = await pipeline.Handle(new DeleteScanInstanceValidationPipelineRequest
        {
            ScanInstanceId = deserializedIpRequest.ScanInstanceId,
            UserInfo = message.UserInfo
        }, cancellationToken);
        return WorkflowValidationScanInstanceResponseHelper.ToRpcResponse(handlerResponse, handlerResponse.ScanInstanceResponse);
    }
}

/// <summary>
/// Shared by the dispatcher and both operation handlers, so all unknown-operation and
/// deserialization failures return the same error shape.
/// </summary>
internal static class WorkflowValidationScanInstanceResponseHelper
{
    internal static WorkflowValidationScanInstanceRpcResponse DeserializationFailed<TEvent>(
        TEvent? _ = default)
    {
        Log.Error("Unable to deserialize {EventType} for workflow validation", typeof(TEvent).Name);
        return ScanInstanceError();
    }

    internal static WorkflowValidationScanInstanceRpcResponse UnknownOperationType(
        ValidatedEventOperationType operationType)
    {
        Log.Error("Unknown operation type ({OperationType}) for workflow validation scan instance event",
            operationType);
        return ScanInstanceError();
    }

    /// <summary>
    /// A fixed message key and text, with no ResponseMessageParams or ScanInstanceResponse.
    /// </summary>
    internal static WorkflowValidationScanInstanceRpcResponse ScanInstanceError() =>
        new()
        {
            Result = RpcResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error occurred",
        };

    /// <summary>
    /// The cast maps by numeric value, so HandlerResponse's result enum and RpcResponse.ResultType
    /// must keep matching underlying values for Success and Error.
    /// </summary>
    internal static WorkflowValidationScanInstanceRpcResponse ToRpcResponse(this HandlerResponse result,
        string? scanInstanceResponse = null) =>
        new()
        {
            Result = (RpcResponse.ResultType)result.Result,
            ResponseKey = result.ResponseKey,
            ResponseMessage = result.ResponseMessage,
            ResponseMessageParams = result.ResponseMessageParams,
            ScanInstanceResponse = scanInstanceResponse,
        };
}
