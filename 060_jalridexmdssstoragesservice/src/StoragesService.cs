/*
 * Connects storage-related event-bus messages to MediatR requests, with one private handler for
 * each message type, all registered in OnStarted. Each request handler opens a fresh DI scope and
 * sets the event's tenant on that scope's tenant provider. It then sends the matching command
 * through the scope's mediator and copies the command result field by field into the RPC response
 * type the bus expects. Cancellation and other exceptions raised inside a handler become
 * ready-made Failure or Error responses built by two generic factory methods, so the bus gets a
 * response rather than an exception. The test-finished handler returns nothing and only logs
 * failures, and the telemetry handler works synchronously without that mapping.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Keeps no per-event state in fields. Every service a handler needs comes from a scope it creates
/// itself, so scoped instances resolved for one message are not reused for another.
/// </summary>
internal sealed class StoragesService : IStoragesService
{
    /// <summary>
    /// Root factory for the per-event scopes. Each handler creates exactly one scope from it and
    /// disposes that scope when it finishes.
    /// </summary>
    private readonly IServiceScopeFactory serviceScopeFactory;
    private readonly IEventBusService _eventBusService;

    /// <summary>
    /// Serves as both the log message for cancellations and the ResponseMessage of the cancelled
    /// response, so changing it changes both.
    /// </summary>
    private const string CancelledMessageTemplate = "Operation was cancelled";

    /// <summary>
    /// Only the event bus is checked for null here. A null bus therefore fails at construction
    /// rather than later in OnStarted.
    /// </summary>
    public StoragesService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
    {
        this.serviceScopeFactory = serviceScopeFactory;
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once, before any subscription. After that the token is only
        // passed along to each subscribe call.
        cancellationToken.ThrowIfCancellationRequested();
        // The ten subscriptions are awaited one after another. If one throws, the ones below it
        // are never made, and only the handlers already subscribed will receive events.
        await _eventBusService.SubscribeToAddStorageEvent(AddStorageEventHandler, cancellationToken);
        await _eventBusService.SubscribeToUpdateStorageEvent(UpdateStorageEventHandler, cancellationToken);
        await _eventBusService.SubscribeToDeleteStorageEvent(DeleteStorageEventHandler, cancellationToken);
        await _eventBusService.SubscribeToImportStorageEvent(ImportStorageEventHandler, cancellationToken);
        await _eventBusService.SubscribeToEnumerateStorageContentRequestRpcEvent(EnumerateStorageContentRequestEventHandler, cancellationToken);
        await _eventBusService.SubscribeToEnumerateAccountSourcesRequestRpcEvent(EnumerateAccountSourcesRequestEventHandler, cancellationToken);
        await _eventBusService.SubscribeToStorageDbQueryEvent(StorageDbQueryEventHandler, cancellationToken);
        await _eventBusService.SubscribeToTestStorageFinishedEvent(TestStorageFinishedEventHandler, cancellationToken);
        await _eventBusService.SubscribeToValidateStoragePartitionEvent(ValidateStoragePartitionEventHandler, cancellationToken);
        await _eventBusService.SubscribeToReconfigureTelemetryEvent(ReconfigureTelemetryEventHandler, cancellationToken);
    }

    private async Task<AddStorageRpcResponse> AddStorageEventHandler(AddStorageEvent addStorageRpcEvent,
        CancellationToken cancellationToken)
    {
        // This check sits outside the try block. A token that is already cancelled on entry
        // therefore throws straight back to the event bus, while cancellation observed later,
        // during Send, is turned into the cancelled response below.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            // A new scope per message keeps scoped services, such as the tenant provider and the
            // mediator pipeline, separate between messages. Disposing the scope at the end of the
            // block releases them after the response object has been built.
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                // The tenant is set on this scope's provider before the command is sent, so
                // services resolved from the same scope while the command is handled can read it.
                // Moving this call after Send would leave the handling without the event's tenant.
                tenantProvider.SetTenantId(addStorageRpcEvent.TenantId);
                var result = await mediator.Send(new AddStorageCommandRequest() { StorageInformation = addStorageRpcEvent.StorageInformation, UserInfo = addStorageRpcEvent.UserInfo }, cancellationToken);

                // Result is cast by numeric value into RpcResponse.ResultType. Null fallbacks
                // apply to two fields: a result with Storage null and IsFirstStorage null yields
                // Storage "" and IsFirstStorage false.
                return new AddStorageRpcResponse()
                {
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage,
                    Storage = result.Storage ?? string.Empty,
                    IsFirstStorage = result.IsFirstStorage ?? false
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            // The OperationCanceledException clause has to precede the general Exception clause,
            // because C# rejects a catch for a derived type placed after its base. Cancellation is
            // logged at Information level rather than Error.
            Log.Information(ex, CancelledMessageTemplate);
            // Cancelled work returns ResultType.Failure with the cancellation key. This keeps it
            // distinguishable from the ResultType.Error used for every other exception.
            return CreateOperationCancelledRpcResponse<AddStorageRpcResponse>();
        }
        catch (Exception ex)
        {
            // Any other exception is logged with its details and replaced by a fixed Error
            // response, so the exception text never reaches the caller.
            Log.Error(ex, "Unable to add storage");
            return CreateInternalErrorRpcResponse<AddStorageRpcResponse>();
        }
    }

    private async Task<UpdateStorageRpcResponse> UpdateStorageEventHandler(UpdateStorageEvent updateStorageRpcEvent,
        CancellationToken cancellationToken)
    {
        // This follows the same order as the add handler: check the token, open a scope, set the
        // tenant, send, then map the result.
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                tenantProvider.SetTenantId(updateStorageRpcEvent.TenantId);
                var result = await mediator.Send(new UpdateStorageCommandRequest
                {
                 StorageId = updateStorageRpcEvent.StorageId, StorageInformation = updateStorageRpcEvent.StorageInformation, UserInfo = updateStorageRpcEvent.UserInfo},
                    cancellationToken);
                // Both UpdatedStorage and OldStorage are passed back together with
                // ResponseMessageParams. Unlike the add handler, no null substitution is applied
                // to these fields.
                return new UpdateStorageRpcResponse()
                {
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage,
                    UpdatedStorage = result.UpdatedStorage,
                    OldStorage = result.OldStorage,
                    ResponseMessageParams = result.ResponseMessageParams,
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<UpdateStorageRpcResponse>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to update storage");
            return CreateInternalErrorRpcResponse<UpdateStorageRpcResponse>();
        }
    }

    private async Task<DeleteStorageRpcResponse> DeleteStorageEventHandler(DeleteStorageEvent deleteStorageEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                tenantProvider.SetTenantId(deleteStorageEvent.TenantId);
                // The delete command carries only the storage id and the user info.
                var result = await mediator.Send(new DeleteStorageCommandRequest
                {
                    StorageId = deleteStorageEvent.StorageId,
                    UserInfo = deleteStorageEvent.UserInfo
                }, cancellationToken);
                // ResponseMessageParams is carried over alongside the standard key and message, so
                // a parameterised message can be filled in on the receiving side.
                return new DeleteStorageRpcResponse()
                {
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage,
                    ResponseMessageParams= result.ResponseMessageParams
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<DeleteStorageRpcResponse>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to delete storage");
            return CreateInternalErrorRpcResponse<DeleteStorageRpcResponse>();
        }
    }

    private async Task<ImportStorageRpcResponse> ImportStorageEventHandler(ImportStorageEvent importStorageEvent,
       CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                tenantProvider.SetTenantId(importStorageEvent.TenantId);
                // RequestUserId and UserInfo are both forwarded as separate fields, next to the
                // storage metadata.
                var result = await mediator.Send(new ImportStorageCommandRequest { RequestUserId = importStorageEvent.RequestUserId, StorageMetadata = importStorageEvent.StorageMetadata, UserInfo = importStorageEvent.UserInfo},
                    cancellationToken);
                // As in the add handler, a null ImportedStorageId becomes an empty string and a
                // null IsFirstStorage becomes false.
                return new ImportStorageRpcResponse()
                {
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage,
                    ImportedStorageId = result.ImportedStorageId ?? string.Empty,
                    IsFirstStorage = result.IsFirstStorage ?? false
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<ImportStorageRpcResponse>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to import storage");
            return CreateInternalErrorRpcResponse<ImportStorageRpcResponse>();
        }
    }

    private async Task<EnumerateStorageContentRequestRpcResponse> EnumerateStorageContentRequestEventHandler(EnumerateStorageContentRequestEvent enumerateStorageContentEvent,
     CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                tenantProvider.SetTenantId(enumerateStorageContentEvent.TenantId);

                // The event's StorageId and Content go straight into the command, with no checks
                // made here.
                var result = await mediator.Send(new EnumerateStorageContentCommandRequest() { StorageId = enumerateStorageContentEvent.StorageId, Content = enumerateStorageContentEvent.Content }, cancellationToken);

                // ContentCollection is assigned directly from the command result. On the cancelled
                // or error paths it keeps whatever default the response type gives it.
                return new EnumerateStorageContentRequestRpcResponse()
                {
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage,
                    ContentCollection = result.ContentCollection,
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<EnumerateStorageContentRequestRpcResponse>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to enumerate storages");
            return CreateInternalErrorRpcResponse<EnumerateStorageContentRequestRpcResponse>();
        }
    }

    private async Task<EnumerateAccountSourcesRequestRpcResponse> EnumerateAccountSourcesRequestEventHandler(EnumerateAccountSourcesRequestEvent enumerateAccountSourcesEvent,
      CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                tenantProvider.SetTenantId(enumerateAccountSourcesEvent.TenantId);
                // This mirrors the storage-content handler, but it is keyed by AccountId instead
                // of StorageId and returns Sources.
                var result = await mediator.Send(new EnumerateAccountSourcesCommandRequest() { AccountId = enumerateAccountSourcesEvent.AccountId, Content = enumerateAccountSourcesEvent.Content }, cancellationToken);

                return new EnumerateAccountSourcesRequestRpcResponse()
                {
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage,
                    Sources = result.Sources,
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<EnumerateAccountSourcesRequestRpcResponse>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to enumerate account sources");
            return CreateInternalErrorRpcResponse<EnumerateAccountSourcesRequestRpcResponse>();
        }
    }

    private async Task<StorageDbQueryRpcResponse> StorageDbQueryEventHandler(StorageDbQueryEvent storageDbQueryEvent, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                tenantProvider.SetTenantId(storageDbQueryEvent.TenantId);
                // A single query request carries the DbQueryType together with Content, StorageId
                // and Source. Any selection between kinds of query therefore happens beyond this
                // call.
                var result = await mediator.Send(new GetStoragesQueryRequest() { 
                    DbQueryType = storageDbQueryEvent.DbQueryType,
                    Content = storageDbQueryEvent.Content, 
                    StorageId = storageDbQueryEvent.StorageId,
                    Source = storageDbQueryEvent.Source
                }, cancellationToken);

                // ListContent and Content are both assigned from the result whatever the query
                // type, so a caller reads whichever one its query filled.
                return new StorageDbQueryRpcResponse()
                {
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage,
                    ListContent = result.ListContent,
                    Content = result.Content
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<StorageDbQueryRpcResponse>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to query storages");
            return CreateInternalErrorRpcResponse<StorageDbQueryRpcResponse>();
        }
    }

    /// <summary>
    /// This handler returns a plain Task and ignores whatever Send returns. It swallows exceptions
    /// after logging them, so the event bus sees the task complete even when handling failed.
    /// </summary>
    private async Task TestStorageFinishedEventHandler(TestStorageFinishedEvent testStorageFinishedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                // The tenant is set before Send here too, so the status update is handled in the
                // event's tenant.
                tenantProvider.SetTenantId(testStorageFinishedEvent.TenantId);
                await mediator.Send(new TestStorageFinishedCommandRequest()
                {
                    StorageId = testStorageFinishedEvent.StorageId,
                    StorageStatus = testStorageFinishedEvent.StorageStatus
                }, cancellationToken);
                // Returning from inside the using block disposes the scope before the method
                // completes.
                return;
            }
        }
        catch (OperationCanceledException ex)
        {
            // Cancellation is only logged here, because there is no response to send back.
            Log.Information(ex, CancelledMessageTemplate);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to query storages");
        }
    }

    private async Task<ValidateStoragePartitionRpcResponse> ValidateStoragePartitionEventHandler(ValidateStoragePartitionEvent validateStoragePartitionEvent, 
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using (var scope = serviceScopeFactory.CreateScope())
            {
                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                tenantProvider.SetTenantId(validateStoragePartitionEvent.TenantId);
                // Forwards the storage id, the candidate partition, the existing partitions and
                // the protocol type. The validation itself happens in the command handler.
                var result = await mediator.Send(new ValidateStoragePartitionCommandRequest() 
                { 
                    StorageId = validateStoragePartitionEvent.StorageId, 
                    StoragePartition = validateStoragePartitionEvent.StoragePartition, 
                    ExistingStoragePartitions = validateStoragePartitionEvent.ExistingStoragePartitions, 
                    ProtocolType = validateStoragePartitionEvent.ProtocolType }, cancellationToken);

                // IsValid is assigned from the command result. The cancelled and error factories
                // do not set it, so on those paths it keeps its default value.
                return new ValidateStoragePartitionRpcResponse
                {
                    IsValid = result.IsValid,
                    Result = (RpcResponse.ResultType)result.Result,
                    ResponseKey = result.ResponseKey,
                    ResponseMessage = result.ResponseMessage
                };
            }
        }
        catch (OperationCanceledException ex)
        {
            Log.Information(ex, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<ValidateStoragePartitionRpcResponse>();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unable to validate storage partiiton.");
            return CreateInternalErrorRpcResponse<ValidateStoragePartitionRpcResponse>();
        }
    }

    /// <summary>
    /// This method is not async and has no try/catch. An exception from resolving services or
    /// reconfiguring is therefore thrown directly to the caller instead of being mapped to a
    /// response or returned as a faulted task.
    /// </summary>
    private Task ReconfigureTelemetryEventHandler(ReconfigureTelemetryEvent request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The using declaration keeps the scope alive until the method returns, after Reconfigure
        // has run.
        using var scope = serviceScopeFactory.CreateScope();
        var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        var mdssTelemetryManager = scope.ServiceProvider.GetRequiredService<IMdssTelemetryManager>();

        // The tenant provider is configured from the whole event rather than through SetTenantId.
        // Only TelemetryConfig is then passed on to the telemetry manager.
        tenantProvider.ConfigureFromEvent(request);
        mdssTelemetryManager.Reconfigure(request.TelemetryConfig);

        return Task.CompletedTask;
    }

    /// <summary>
    /// This method is generic so each handler can build its own response type. The RpcResponse
    /// constraint gives access to the shared Result, ResponseKey and ResponseMessage fields, and
    /// new() allows T to be constructed. Fields specific to the response type stay at their
    /// defaults.
    /// </summary>
    private static T CreateOperationCancelledRpcResponse<T>() where T : RpcResponse, new()
    {
        return new T
        {
            Result = RpcResponse.ResultType.Failure,
            ResponseKey = "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
            ResponseMessage = CancelledMessageTemplate
        };
    }

    /// <summary>
    /// Used for every exception other than cancellation in the response-returning handlers. It sets
    /// ResultType.Error with a fixed key and message, so the details of the failure exist only in
    /// the log entry written just before.
    /// </summary>
    private static T CreateInternalErrorRpcResponse<T>() where T : RpcResponse, new()
    {
        return new T
        {
            Result = RpcResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
            ResponseMessage = "An error has occurred"
        };
    }
}
