/*
 * Connects event-bus messages to tenant-scoped workflow handlers. Start registers one callback per
 * message type, and each callback checks cancellation, opens a dependency-injection scope for the
 * message's tenant, resolves a mediator, pipeline or telemetry manager from that scope, and
 * forwards the message fields as a request. Request/response callbacks copy the handler's result,
 * key and message into an RPC response, and turn exceptions raised inside their try block into a
 * Failure reply with a generic key. Callbacks that return a plain Task either let errors propagate
 * or only log them. The two injected fields are the only state shared between messages.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Holds no per-message or per-tenant state. Every tenant-specific service is resolved from a fresh
/// scope inside each callback, so one instance can serve messages for different tenants.
/// </summary>
internal sealed class WorkflowService : IWorkflowService
{
    /// <summary>
    /// Used by every callback to create a scope bound to the message's TenantId. Each scope is
    /// declared with using var, so it and the services resolved from it are disposed when the
    /// callback returns, after all awaited work has finished.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    /// <summary>
    /// Only Start reads this field, to register the callbacks. The bus then invokes those callbacks
    /// with each incoming message and the token it supplies.
    /// </summary>
    private readonly IEventBusService _eventBusService;

    public WorkflowService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusService = eventBusService;
    }

    /// <summary>
    /// The registrations are awaited one after another in the listed order. If one subscription
    /// throws or the token is cancelled partway, the later message types are never registered and
    /// their events go unhandled. Each method group must match the delegate shape its Subscribe
    /// method expects: the RPC callbacks return a response object, and the others return Task.
    /// </summary>
    public async Task Start(CancellationToken cancellationToken)
    {
        await _eventBusService.SubscribeToAddWorkflowEvent(AddWorkflowEventHandler, cancellationToken);
        await _eventBusService.SubscribeToUpdateWorkflowEvent(UpdateWorkflowEventHandler, cancellationToken);
        await _eventBusService.SubscribeToDeleteWorkflowEvent(DeleteWorkflowEventHandler, cancellationToken);
        await _eventBusService.SubscribeToGetSingleWorkflowEvent(GetSingleWorkflowEventHandler, cancellationToken);
        await _eventBusService.SubscribeToGetMultipleWorkflowEvent(GetMultipleWorkflowEventHandler, cancellationToken);
        await _eventBusService.SubscribeToSetDefaultWorkflowEvent(SetDefaultWorkflowEventHandler, cancellationToken);
        await _eventBusService.SubscribeToImportWorkflowEvent(ImportWorkflowEventHandler, cancellationToken);
        await _eventBusService.SubscribeToGetScanWorkflowSnapshotsFromScan(GetScanWorkflowSnapshots, cancellationToken);
        await _eventBusService.SubscribeToGetScanWorkflowSnapshotById(GetScanWorkflowSnapshot, cancellationToken);
        await _eventBusService.SubscribeToUpdateWorkflowSnapShotsRemediationsStatisticsEvent(UpdateWorkflowSnapShotsRemediationsStatisticsEventHandler, cancellationToken);
        await _eventBusService.SubscribeToRefreshWorkflowSupportedTechnologiesEvent(RefreshWorkflowSupportedTechnologies, cancellationToken);
        await _eventBusService.SubscribeToRefreshAllWorkflowsSupportedTechnologiesEvent(RefreshAllWorkflowsSupportedTechnologies, cancellationToken);
        await _eventBusService.SubscribeToScanInstanceUpdatedEvent(ScanInstanceUpdatedEventHandler, cancellationToken);
        await _eventBusService.SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler, cancellationToken);
    }
    /// <summary>
    /// There is no try/catch here, so an exception from any Send reaches the bus. Commands are sent
    /// one at a time within the same scope. For example, with three projections where the second
    /// fails, the first is already applied, the third is never sent, and the error propagates. An
    /// empty collection sends nothing and completes normally.
    /// </summary>
    private async Task UpdateWorkflowSnapShotsRemediationsStatisticsEventHandler(UpdateWorkflowSnapShotsRemediationsStatisticsEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);

        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        // Each key/value pair is deconstructed. The key becomes WorkflowSnapshotId, and the
        // projection is passed through unchanged as RemediationsStatistics.
        foreach (var (scanId, remediationsStatisticsProjection) in message.RemediationsStatisticsProjections)
        {
            await mediator.Send(new UpdateStatisticsScanWorkflowSnapshotCommandRequest()
            {
                WorkflowSnapshotId = scanId,
                RemediationsStatistics = remediationsStatisticsProjection
            }, cancellationToken);
        }
    }
    /// <summary>
    /// Sends an add command built from the message's workflow, onboarding flag and user info, then
    /// maps the command response to the RPC response.
    /// </summary>
    private async Task<AddWorkflowRpcResponse> AddWorkflowEventHandler(AddWorkflowEvent message, CancellationToken cancellationToken)
    {
        // This check runs before the try block. A token that is already cancelled therefore throws
        // OperationCanceledException to the bus instead of producing a Failure reply. The same
        // holds for errors from scope creation or GetRequiredService.
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            // Cancellation during Send is caught by the general catch below, so it produces the
            // generic error reply rather than a distinct cancelled result.
            var addWorkflowCommandResponse = await mediator.Send(new AddWorkflowCommandRequest()
            {
                Workflow = message.Workflow,
                IsRequestFromOnboarding = message.IsRequestFromOnboarding,
                UserInfo = message.UserInfo
            }, cancellationToken);
            
            
            // The cast converts the numeric value of the command's result enum to
            // RpcResponse.ResultType. It depends on the two enums sharing underlying values. A C#
            // enum cast does not validate, so an undefined value passes through unchanged.
            return new AddWorkflowRpcResponse()
            {
                WorkflowId = addWorkflowCommandResponse.WorkflowId,
                Result = (RpcResponse.ResultType)addWorkflowCommandResponse.Result,
                ResponseKey = addWorkflowCommandResponse.ResponseKey,
                ResponseMessage = addWorkflowCommandResponse.ResponseMessage
            };
        }
        catch (Exception exception)
        {
            // The exception is logged with its stack trace. The caller receives only the generic
            // key and message, not the exception detail.
            Log.Error(exception, "Unable to add workflow");
            
            // WorkflowId is not set on failure, so it keeps the default value of its type.
            return new AddWorkflowRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
    /// <summary>
    /// Maps the message's WorkflowId to the command's Id, and passes the workflow and user info
    /// along with it.
    /// </summary>
    private async Task<UpdateWorkflowRpcResponse> UpdateWorkflowEventHandler(UpdateWorkflowEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            var updateWorkflowCommandResponse = await mediator.Send(new UpdateWorkflowCommandRequest()
            {
                Id = message.WorkflowId,
                Workflow = message.Workflow,
                UserInfo = message.UserInfo,
            }, cancellationToken);

            // Unlike the add reply, this one also forwards ResponseMessageParams, which carries
            // any values the response message expects.
            return new UpdateWorkflowRpcResponse()
            {
                Result = (RpcResponse.ResultType)updateWorkflowCommandResponse.Result,
                ResponseKey = updateWorkflowCommandResponse.ResponseKey,
                ResponseMessage = updateWorkflowCommandResponse.ResponseMessage,
                ResponseMessageParams = updateWorkflowCommandResponse.ResponseMessageParams
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Unable to update Workflow");
            // The failure reply leaves ResponseMessageParams unset.
            return new UpdateWorkflowRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
    /// <summary>
    /// Sends a delete command carrying only the workflow id and user info. The command's result and
    /// message fields, including ResponseMessageParams, are copied onto the reply.
    /// </summary>
    private async Task<DeleteWorkflowRpcResponse> DeleteWorkflowEventHandler(DeleteWorkflowEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            // The command handler decides what a missing id means. That outcome reaches the caller
            // through Result and the message fields, not as an exception.
            var deleteWorkflowCommandResponse = await mediator.Send(new DeleteWorkflowCommandRequest()
            {
                WorkflowId = message.WorkflowId,
                UserInfo = message.UserInfo
            }, cancellationToken);

            return new DeleteWorkflowRpcResponse()
            {
                Result = (RpcResponse.ResultType)deleteWorkflowCommandResponse.Result,
                ResponseKey = deleteWorkflowCommandResponse.ResponseKey,
                ResponseMessage = deleteWorkflowCommandResponse.ResponseMessage,
                ResponseMessageParams = deleteWorkflowCommandResponse.ResponseMessageParams
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Unable to delete workflow");
            return new DeleteWorkflowRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// The filter is forwarded unchanged, so which workflow matches is decided entirely by the
    /// query handler.
    /// </summary>
    private async Task<GetSingleWorkflowRpcResponse> GetSingleWorkflowEventHandler(GetSingleWorkflowEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            var getSingleWorkflowQueryResponse = await mediator.Send(new GetSingleWorkflowQueryRequest()
            {
                SingleWorkflowFilter = message.SingleWorkflowFilter
            }, cancellationToken);

            // Workflow comes straight from the query response and may be whatever the handler
            // returned when nothing matched.
            return new GetSingleWorkflowRpcResponse()
            {
                Workflow = getSingleWorkflowQueryResponse.Workflow,
                Result = (RpcResponse.ResultType)getSingleWorkflowQueryResponse.Result,
                ResponseKey = getSingleWorkflowQueryResponse.ResponseKey,
                ResponseMessage = getSingleWorkflowQueryResponse.ResponseMessage,

            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Unable to get workflow");
            // On failure, Workflow is left unset, so callers should check Result before reading
            // it.
            return new GetSingleWorkflowRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// Forwards the filter together with the IsExport flag. How the flag changes the result is up
    /// to the request handler.
    /// </summary>
    private async Task<GetMultipleWorkflowRpcResponse> GetMultipleWorkflowEventHandler(GetMultipleWorkflowsEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            var getMultipleWorkflowResponse = await mediator.Send(new GetMultipleWorkflowRequest()
            {
                MultipleWorkflowsFilter = message.MultipleWorkflowsFilter,
                IsExport = message.IsExport
            }, cancellationToken);

            // Workflows is copied as the handler returned it. No filtering or paging happens here.
            return new GetMultipleWorkflowRpcResponse()
            {
                Workflows = getMultipleWorkflowResponse.Workflows,
                Result = (RpcResponse.ResultType)getMultipleWorkflowResponse.Result,
                ResponseKey = getMultipleWorkflowResponse.ResponseKey,
                ResponseMessage = getMultipleWorkflowResponse.ResponseMessage
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Unable to get Workflows");
            // Workflows is left unset on failure, which differs from an empty list returned on
            // success.
            return new GetMultipleWorkflowRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// Sends a set-default command for the given workflow id on behalf of the user. Only the
    /// result, key and message are returned.
    /// </summary>
    private async Task<SetDefaultWorkflowRpcResponse> SetDefaultWorkflowEventHandler(
        SetDefaultWorkflowEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            var setDefaultWorkflowCommandResponse = await mediator.Send(new SetDefaultWorkflowCommandRequest()
            {
                WorkflowId = message.WorkflowId,
                UserInfo = message.UserInfo
            }, cancellationToken);

            return new SetDefaultWorkflowRpcResponse()
            {
                Result = (RpcResponse.ResultType)setDefaultWorkflowCommandResponse.Result,
                ResponseKey = setDefaultWorkflowCommandResponse.ResponseKey,
                ResponseMessage = setDefaultWorkflowCommandResponse.ResponseMessage
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Unable to set default Workflow");
            return new SetDefaultWorkflowRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
    /// <summary>
    /// Forwards the workflow, user info and Storages from the message to the import command.
    /// </summary>
    private async Task<ImportWorkflowRpcResponse> ImportWorkflowEventHandler(ImportWorkflowEvent message,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // As in the other RPC callbacks, cancellation and scope resolution happen before the try
        // block and are not turned into a Failure reply.
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            // Only Result and the two message fields of the import command's response are forwarded.
            var importWorkflowCommandResponse = await mediator.Send(new ImportWorkflowCommandRequest()
            {
                Workflow = message.Workflow,
                UserInfo = message.UserInfo,
                Storages = message.Storages
            }, cancellationToken);

            return new ImportWorkflowRpcResponse()
            {
                Result = (RpcResponse.ResultType)importWorkflowCommandResponse.Result,
                ResponseKey = importWorkflowCommandResponse.ResponseKey,
                ResponseMessage = importWorkflowCommandResponse.ResponseMessage
            };
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Unable to import Workflow");
            return new ImportWorkflowRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }

    /// <summary>
    /// Asks for every snapshot tied to one scan id, with IsExport forwarded. The reply carries the
    /// snapshot collection with the status fields.
    /// </summary>
    private async Task<GetScanWorkflowSnapshotsFromScanRpcResponse> GetScanWorkflowSnapshots(GetScanWorkflowSnapshotsFromScanEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            // The request type named CommandRequest is used here as a read, and its response
            // supplies the ScanWorkflowSnapshots copied below.
            var getScanWorkflowSnapshotResponse = await mediator.Send(new GetScanWorkflowSnapshotsByScanIdCommandRequest()
            {
                ScanId = message.ScanId,
                IsExport = message.IsExport
            }, cancellationToken);

            return new GetScanWorkflowSnapshotsFromScanRpcResponse()
            {
                Result = (RpcResponse.ResultType)getScanWorkflowSnapshotResponse.Result,
                ResponseKey = getScanWorkflowSnapshotResponse.ResponseKey,
                ResponseMessage = getScanWorkflowSnapshotResponse.ResponseMessage,
                ScanWorkflowSnapshots = getScanWorkflowSnapshotResponse.ScanWorkflowSnapshots
            };
        }
        catch (Exception exception)
        {
            // ScanId is passed as a structured log property, so failures can be filtered by scan
            // in Serilog sinks.
            Log.Error(exception, "Unable to get scan workflow snapshots for scan with ID {ScanId}", message.ScanId);
            return new GetScanWorkflowSnapshotsFromScanRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
    /// <summary>
    /// Looks up a single snapshot by its own id, not by a scan id, and returns it with the status
    /// fields.
    /// </summary>
    private async Task<GetScanWorkflowSnapshotByIdRpcResponse> GetScanWorkflowSnapshot(GetScanWorkflowSnapshotByIdEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            var getScanWorkflowSnapshotResponse = await mediator.Send(new GetScanWorkflowSnapshotByIdCommandRequest()
            {
                ScanWorkflowSnapshotId = message.ScanWorkflowSnapshotId
            }, cancellationToken);

            return new GetScanWorkflowSnapshotByIdRpcResponse()
            {
                Result = (RpcResponse.ResultType)getScanWorkflowSnapshotResponse.Result,
                ResponseKey = getScanWorkflowSnapshotResponse.ResponseKey,
                ResponseMessage = getScanWorkflowSnapshotResponse.ResponseMessage,
                ScanWorkflowSnapshot = getScanWorkflowSnapshotResponse.ScanWorkflowSnapshot
            };
        }
        catch (Exception exception)
        {
            // The snapshot id is logged as a structured property, matching the lookup key the
            // caller sent.
            Log.Error(exception, "Unable to get scan workflow snapshot with ID {ScanWorkflowSnapshotId}", message.ScanWorkflowSnapshotId);
            return new GetScanWorkflowSnapshotByIdRpcResponse()
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
    /// <summary>
    /// Calls a dedicated pipeline rather than the mediator, then maps its result, key, message and
    /// refreshed Workflow onto the reply.
    /// </summary>
    private async Task<RefreshWorkflowSupportedTechnologiesRpcResponse> RefreshWorkflowSupportedTechnologies(RefreshWorkflowSupportedTechnologiesEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        // The pipeline is resolved from the tenant scope, so it operates on the tenant named in
        // the message.
        var refreshWorkflowSupportedTechnologiesPipeline = scope.ServiceProvider.GetRequiredService<IRefreshWorkflowSupportedTechnologiesPipeline>();
        try
        {
            // Cancellation raised while the pipeline runs is caught separately below, unlike in
            // the mediator-based callbacks.
            var refreshWorkflowSupportedTechnologiesResponse = await refreshWorkflowSupportedTechnologiesPipeline.Handle(new RefreshWorkflowSupportedTechnologiesPipelineRequest()
            {
                WorkflowId = message.WorkflowId
            }, cancellationToken);
            return new RefreshWorkflowSupportedTechnologiesRpcResponse()
            {
                Result = (RpcResponse.ResultType)refreshWorkflowSupportedTechnologiesResponse.Result,
                ResponseMessage = refreshWorkflowSupportedTechnologiesResponse.ResponseMessage,
                ResponseKey = refreshWorkflowSupportedTechnologiesResponse.ResponseKey,
                Workflow = refreshWorkflowSupportedTechnologiesResponse.Workflow
            };
        }
        catch (OperationCanceledException exception)
        {
            // A cancelled refresh is logged at Information level and returns its own cancellation
            // key, so callers can tell it apart from a genuine error. The
            // OperationCanceledException catch must come before the general Exception catch,
            // because C# rejects a catch that a previous catch already covers.
            Log.Information(exception, "Operation was cancelled");
            return new RefreshWorkflowSupportedTechnologiesRpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_OPERATION_CANCELLED",
                ResponseMessage = "Operation was cancelled."
            };
        }
        catch (Exception exception)
        {
            // Any other exception produces the generic error reply, with Workflow left unset.
            Log.Error(exception, "Unable to refresh workflow supported technologies");
            return new RefreshWorkflowSupportedTechnologiesRpcResponse
            {
                Result = RpcResponse.ResultType.Failure,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error occurred"
            };
        }
    }
        /// <summary>
        /// Sends no reply, so exceptions raised inside the try block are logged and swallowed, and
        /// the bus sees normal completion. The pipeline request has no fields, so which workflows
        /// are refreshed is decided by the pipeline itself.
        /// </summary>
        private async Task RefreshAllWorkflowsSupportedTechnologies(RefreshAllWorkflowsSupportedTechnologiesEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var refreshAllWorkflowsSupportedTechnologiesPipeline = scope.ServiceProvider.GetRequiredService<IRefreshAllWorkflowsSupportedTechnologiesPipeline>();
        try
        {
            await refreshAllWorkflowsSupportedTechnologiesPipeline.Handle(new RefreshAllWorkflowsSupportedTechnologiesPipelineRequest(), cancellationToken);
        }
        catch (OperationCanceledException exception)
        {
            // Cancellation is logged at Information level, separately from real failures.
            Log.Information(exception, "Operation was cancelled");
        }
        catch (Exception exception)
        {
            Log.Error(exception, "Unable to refresh all workflows supported technologies");
        }
    }
    /// <summary>
    /// Publishes a notification rather than sending a request. Every handler registered for it is
    /// invoked through the mediator, and there is no return value to forward.
    /// </summary>
    private async Task ScanInstanceUpdatedEventHandler(ScanInstanceUpdatedEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var scope = _serviceScopeFactory.CreateScopeForTenant(message.TenantId);
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        try
        {
            // Only ScanPoolId is carried over from the event. Other fields of
            // ScanInstanceUpdatedEvent are not read.
            await mediator.Publish(new RefreshWorkflowsByScanPoolNotification
            {
                ScanPoolId = message.ScanPoolId
            }, cancellationToken);
        }
        catch (OperationCanceledException exception)
        {
            Log.Information(exception, "Operation was cancelled");
        }
        catch (Exception exception)
        {
            // Errors are logged with the scan pool id and then swallowed, so the bus treats the
            // event as handled.
            Log.Error(exception, "Unable to refresh workflows for scan pool {ScanPoolId} after scan instance update", message.ScanPoolId);
        }
    }
    /// <summary>
    /// Handles the reconfigure telemetry event by reconfiguring the telemetry manager with the new telemetry configuration.
    /// </summary>
    private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken)
    {
        // The method is not async, so a cancellation here, or an exception from scope creation or
        // Reconfigure, is thrown directly to the caller rather than returned as a faulted Task.
        cancellationToken.ThrowIfCancellationRequested();
        // The scope is disposed when the method returns. The telemetry manager is used only within
        // this call.
        using var scope = _serviceScopeFactory.CreateScopeForTenant(request.TenantId);

        var telemetryManager = scope.ServiceProvider.GetRequiredService<IMdssTelemetryManager>();

        telemetryManager.Reconfigure(request.TelemetryConfig);

        // All the work runs synchronously before this line, so the task is already complete when
        // it is returned.
        return Task.CompletedTask;
    }
}
