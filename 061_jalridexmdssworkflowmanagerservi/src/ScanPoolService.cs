/*
 * Answers scan-pool workflow validation requests from the event bus. Each request gets a DI scope
 * for its tenant, and the handler for its operation type is picked from all registered operation
 * handlers. The Add, Update, Delete and Import handlers each deserialize the JSON scan-pool event
 * carried in the message and run the matching validation pipeline in that scope. Unknown operation
 * types and any exception become error replies from WorkflowValidationScanPoolResponseHelper.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Routes scan-pool validation requests to the operation handler registered for the message's
/// operation type.
/// </summary>
internal sealed class ScanPoolService(IEventBusService eventBusService, IServiceScopeFactory serviceScopeFactory) : IScanPoolService
{
    public Task Start(CancellationToken cancellationToken) =>
        eventBusService.SubscribeToWorkflowValidationScanPoolEvent(WorkflowValidationScanPoolEventHandler, cancellationToken);

    private async Task<WorkflowValidationScanPoolRpcResponse> WorkflowValidationScanPoolEventHandler(
        WorkflowValidationScanPoolEvent message, CancellationToken cancellationToken)
    {
        // A cancelled token throws before the scope is created and outside the try, so it is not
        // turned into an error reply.
        cancellationToken.ThrowIfCancellationRequested();

        using var scope = serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        // The lookup is rebuilt for every message. ToDictionary throws if two handlers share an
        // OperationType, and since that happens before the try, the exception reaches the caller.
        var handlers = scope.ServiceProvider.GetRequiredService<IEnumerable<IWorkflowValidationScanPoolOperationHandler>>()
            .ToDictionary(h => h.OperationType);

        try
        {
            // An operation type with no registered handler gets the unknown-operation reply
            // instead of an exception.
            return handlers.TryGetValue(message.OperationType, out var handler)
                ? await handler.HandleAsync(message, scope, cancellationToken)
                : WorkflowValidationScanPoolResponseHelper.UnknownOperationType(message.OperationType);
        }
        catch (Exception ex)
        {
            // Any handler or pipeline failure, cancellation included, is logged with the operation
            // type and answered with the generic scan-pool error.
            Log.Error(ex, "Unable to process workflow validation for scan pool operation {OperationType}.", message.OperationType);
            return WorkflowValidationScanPoolResponseHelper.ScanPoolError();
        }
    }
}

/// <summary>
/// Found by its OperationType, and it resolves its pipeline from the request's tenant scope that is
/// passed in.
/// </summary>
internal sealed class AddScanPoolValidationOperationHandler : IWorkflowValidationScanPoolOperationHandler
{
    public ValidatedEventOperationType OperationType => ValidatedEventOperationType.Add;

    public async Task<WorkflowValidationScanPoolRpcResponse> HandleAsync(WorkflowValidationScanPoolEvent message, IServiceScope scope, CancellationToken cancellationToken)
    {
        var evt = JsonParser<AddScanPoolEvent>.Deserialize(message.ScanPoolEvent);
        // A null parse result gets a reply naming AddScanPoolEvent instead of reaching the
        // pipeline.
        if (evt == null)
        {
            return WorkflowValidationScanPoolResponseHelper.DeserializationFailed<AddScanPoolEvent>();
        }

        // Only the scan pool and the caller's user info go to the pipeline. Both the result and
        // its ScanPoolResponse go into the reply.
        var result = await scope.ServiceProvider.GetRequiredService<IAddScanPoolValidationPipeline>().Handle(
            new AddScanPoolValidationPipelineRequest { ScanPool = evt.ScanPool, UserInfo = message.UserInfo }, cancellationToken);
        return WorkflowValidationScanPoolResponseHelper.ToRpcResponse(result, result.ScanPoolResponse);
    }
}

/// <summary>
/// Has the same shape as the add handler, except the update request also names the ScanPoolId being
/// changed.
/// </summary>
internal sealed class UpdateScanPoolValidationOperationHandler : IWorkflowValidationScanPoolOperationHandler
{
    public ValidatedEventOperationType OperationType => ValidatedEventOperationType.Update;

    public async Task<WorkflowValidationScanPoolRpcResponse> HandleAsync(WorkflowValidationScanPoolEvent message, IServiceScope scope, CancellationToken cancellationToken)
    {
        var evt = JsonParser<UpdateScanPoolEvent>.Deserialize(message.ScanPoolEvent);
        if (evt == null)
        {
            return WorkflowValidationScanPoolResponseHelper.DeserializationFailed<UpdateScanPoolEvent>();
        }

        var result = await scope.ServiceProvider.GetRequiredService<IUpdateScanPoolValidationPipeline>().Handle(
            new UpdateScanPoolValidationPipelineRequest { ScanPoolId = evt.ScanPoolId, ScanPool = evt.ScanPool, UserInfo = message.UserInfo }, cancellationToken);
        return WorkflowValidationScanPoolResponseHelper.ToRpcResponse(result, result.ScanPoolResponse);
    }
}

/// <summary>
/// Only the scan pool id is taken from the event, and no scan pool body is sent to the pipeline.
/// </summary>
internal sealed class DeleteScanPoolValidationOperationHandler : IWorkflowValidationScanPoolOperationHandler
{
    public ValidatedEventOperationType OperationType => ValidatedEventOperationType.Delete;

    public async Task<WorkflowValidationScanPoolRpcResponse> HandleAsync(WorkflowValidationScanPoolEvent message, IServiceScope scope, CancellationToken cancellationToken)
    {
        var evt = JsonParser<DeleteScanPoolEvent>.Deserialize(message.ScanPoolEvent);
        if (evt == null)
        {
            return WorkflowValidationScanPoolResponseHelper.DeserializationFailed<DeleteScanPoolEvent>();
        }

        var result = await scope.ServiceProvider.GetRequiredService<IDeleteScanPoolValidationPipeline>().Handle(
            new DeleteScanPoolValidationPipelineRequest { ScanPoolId = evt.ScanPoolId, UserInfo = message.UserInfo }, cancellationToken);
        return WorkflowValidationScanPoolResponseHelper.ToRpcResponse(result, result.ScanPoolResponse);
    }
}

/// <summary>
/// Mirrors the add handler: the scan pool body and user info go to the import pipeline.
/// </summary>
internal sealed class ImportScanPoolValidationOperationHandler : IWorkflowValidationScanPoolOperationHandler
{
    public ValidatedEventOperationType OperationType => ValidatedEventOperationType.Import;

    public async Task<WorkflowValidationScanPoolRpcResponse> HandleAsync(WorkflowValidationScanPoolEvent message, IServiceScope scope, CancellationToken cancellationToken)
    {
        var evt = JsonParser<ImportScanPoolEvent>.Deserialize(message.ScanPoolEvent);
        if (evt == null)
        {
            return WorkflowValidationScanPoolResponseHelper.DeserializationFailed<ImportScanPoolEvent>();
        }

        var result = await scope.ServiceProvider.GetRequiredService<IImportScanPoolValidationPipeline>().Handle(
            new ImportScanPoolValidationPipelineRequest { ScanPool = evt.ScanPool, UserInfo = message.UserInfo }, cancellationToken);
        return WorkflowValidationScanPoolResponseHelper.ToRpcResponse(result, result.ScanPoolResponse);
    }
}
