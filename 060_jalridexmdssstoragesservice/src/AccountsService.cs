/*
 * Connects account events from the event bus to MediatR commands and returns each command's
 * outcome as an RPC response. OnStarted must run first, because it registers every private handler
 * with the bus. Each handler opens its own DI scope, sets the event's tenant on the scoped tenant
 * provider, sends one command and maps the handler response into the matching RPC response type.
 * Inside the try block, a cancellation becomes a Cancelled response and any other exception
 * becomes a generic Error response, both logged. The autodiscovery-start handler returns nothing,
 * so its failures are only logged.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Holds only the scope factory and the event bus. All per-event state, such as the tenant id and
/// the mediator, lives in the scope each handler creates, so no state is shared between concurrent
/// events.
/// </summary>
internal sealed class AccountsService : IAccountsService
{
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusService _eventBusService;
    /// <summary>
    /// Used both as the log message for cancellations and as the ResponseMessage in every Cancelled
    /// response.
    /// </summary>
    private const string CancelledMessageTemplate = "Operation was cancelled";

    public AccountsService(IServiceScopeFactory serviceScopeFactory, IEventBusService eventBusService)
    {
        // Both dependencies are checked here, so the handlers never need null checks before using
        // them.
        _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
    }

    /// <summary>
    /// Subscriptions are awaited one after another. If one throws, the later ones are never
    /// registered. Each handler is passed as a method group bound to this instance.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBusService.SubscribeToAddAccountEvent(AddAccountEventHandler, cancellationToken);
        await _eventBusService.SubscribeToUpdateAccountEvent(UpdateAccountEventHandler, cancellationToken);
        await _eventBusService.SubscribeToDeleteAccountEvent(DeleteAccountEventHandler, cancellationToken);
        await _eventBusService.SubscribeToImportAccountEvent(ImportAccountEventHandler, cancellationToken);
        await _eventBusService.SubscribeToAccountDbQueryEvent(AccountDbQueryEventHandler, cancellationToken);
        
        //Autodiscovery
        await _eventBusService.SubscribeToEnumerateAccountAvailableStorageUnitsRequestRpcEvent(EnumerateAccountAvailableStorageUnitsRequestEventHandler, cancellationToken);
        // Unlike the subscriptions above, this handler returns a plain Task rather than an
        // RpcResponse, so the publisher gets no result back.
        await _eventBusService.SubscribeToStartAccountAutodiscoveryEvent(StartAccountAutodiscoveryEventHandler, cancellationToken);
    }

    /// <summary>
    /// Copies Result, ResponseKey, ResponseMessage and Account whatever the outcome, so a failed
    /// add still returns the handler's key and message. The enum cast maps by underlying numeric
    /// value, so HandlerResponse.ResultType and RpcResponse.ResultType must keep matching values.
    /// </summary>
    private async Task<AddAccountRpcResponse> AddAccountEventHandler(AddAccountEvent addAccountRpcEvent, CancellationToken cancellationToken)
    {
        // This check sits outside the try, so a token that is already cancelled on entry throws to
        // the bus instead of becoming a Cancelled response.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // A new scope per event keeps scoped services, including the tenant provider, apart
            // from other events. It is disposed when the method leaves, after the awaited Send has
            // finished.
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            // The tenant must be set before mediator.Send, so the scoped services the command
            // handler uses see this event's tenant.
            tenantProvider.SetTenantId(addAccountRpcEvent.TenantId);

            var response = await mediator.Send(new AddAccountCommandRequest()
            {
                UserInfo = addAccountRpcEvent.UserInfo,
                AccountInformation = addAccountRpcEvent.AccountInformation
            }, cancellationToken);
            return new AddAccountRpcResponse()
            {
                Result = (RpcResponse.ResultType)response.Result,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage,
                Account = response.Account
            };
        }
        catch (OperationCanceledException operationCanceledException)
        {
            Log.Information(operationCanceledException, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<AddAccountRpcResponse>();
        }
        catch (Exception exception)
        {
            Log.Error(exception, $"Unable to handle {nameof(AddAccountEvent)}");
            return CreateInternalErrorRpcResponse<AddAccountRpcResponse>();
        }
    }

    /// <summary>
    /// Returns the handler's error fields, including ResponseMessageParams, when the result is not
    /// Ok or no updated account came back. Example: Result Ok with UpdatedAccount null takes the
    /// first branch and returns Ok with no AccountId. Only a real update can trigger an
    /// autodiscovery job.
    /// </summary>
    private async Task<UpdateAccountRpcResponse> UpdateAccountEventHandler(UpdateAccountEvent updateAccountRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            // The tenant id for the published autodiscovery event is read from this provider, not
            // copied from the incoming event.
            var eventBusTenantProvider = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            tenantProvider.SetTenantId(updateAccountRpcEvent.TenantId);

            var response = await mediator.Send(new UpdateAccountCommandRequest()
            {
                AccountId = updateAccountRpcEvent.AccountId,
                UserInfo = updateAccountRpcEvent.UserInfo,
                AccountInformation = updateAccountRpcEvent.AccountInformation
            }, cancellationToken);

            if (response.Result != HandlerResponse.ResultType.Ok || response.UpdatedAccount is null)
            {
                return new UpdateAccountRpcResponse
                {
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage,
                    ResponseMessageParams = response.ResponseMessageParams
                };
            }

            // AutoDiscovery is compared with true, so both false and null skip publishing. The
            // publish is awaited before responding. If it throws, the catch returns Error even
            // though the update already went through.
            if (response.UpdatedAccount.AutoDiscovery == true)
            {
                await _eventBusService.PublishStartAutodiscoveryJobOnDemandEvent(new StartAutodiscoveryJobOnDemandEvent
                {
                    AccountId = updateAccountRpcEvent.AccountId,
                    TenantId = eventBusTenantProvider.TenantId
                }, cancellationToken);
            }

            // A successful update returns only the account id and Ok, with no ResponseKey or
            // ResponseMessage.
            return new UpdateAccountRpcResponse
            {
                AccountId = response.UpdatedAccount.Id,
                Result = RpcResponse.ResultType.Ok
            };
        }
        catch (OperationCanceledException operationCanceledException)
        {
            Log.Information(operationCanceledException, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<UpdateAccountRpcResponse>();
        }
        catch (Exception exception)
        {
            Log.Error(exception, $"Unable to handle {nameof(UpdateAccountEvent)}");
            return CreateInternalErrorRpcResponse<UpdateAccountRpcResponse>();
        }
    }

    /// <summary>
    /// On Ok the response carries only the result. On any other result it adds ResponseKey and
    /// ResponseMessage but not message parameters.
    /// </summary>
    private async Task<DeleteAccountRpcResponse> DeleteAccountEventHandler(DeleteAccountEvent deleteAccountRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            tenantProvider.SetTenantId(deleteAccountRpcEvent.TenantId);

            var response = await mediator.Send(new DeleteAccountCommandRequest()
            {
                AccountId = deleteAccountRpcEvent.AccountId,
                UserInfo = deleteAccountRpcEvent.UserInfo
            }, cancellationToken);
            // Ok is set explicitly rather than cast, so the success branch does not depend on the
            // two enums lining up.
            return response.Result == HandlerResponse.ResultType.Ok
                ? new DeleteAccountRpcResponse()
                {
                    Result = RpcResponse.ResultType.Ok
                } :
                 new DeleteAccountRpcResponse()
                {
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage
                };
        }
        catch (OperationCanceledException operationCanceledException)
        {
            Log.Information(operationCanceledException, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<DeleteAccountRpcResponse>();
        }
        catch (Exception exception)
        {
            Log.Error(exception, $"Unable to handle {nameof(DeleteAccountEvent)}");
            return CreateInternalErrorRpcResponse<DeleteAccountRpcResponse>();
        }
    }

    /// <summary>
    /// Same shape as delete: the whole account from the event is handed to the command, and only
    /// the result, plus key and message on failure, comes back.
    /// </summary>
    private async Task<ImportAccountRpcResponse> ImportAccountEventHandler(ImportAccountEvent importAccountEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            tenantProvider.SetTenantId(importAccountEvent.TenantId);

            var response = await mediator.Send(new ImportAccountCommandRequest
            {
                Account = importAccountEvent.Account,
                UserInfo = importAccountEvent.UserInfo
            }, cancellationToken);

            return response.Result == HandlerResponse.ResultType.Ok
                ? new ImportAccountRpcResponse
                {
                    Result = RpcResponse.ResultType.Ok
                }
                : new ImportAccountRpcResponse
                {
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage
                };
        }
        catch (OperationCanceledException operationCanceledException)
        {
            Log.Information(operationCanceledException, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<ImportAccountRpcResponse>();
        }
        catch (Exception exception)
        {
            Log.Error(exception, $"Unable to handle {nameof(ImportAccountEvent)}");
            return CreateInternalErrorRpcResponse<ImportAccountRpcResponse>();
        }
    }

    /// <summary>
    /// Forwards the query text, query type, credentials and account id unchanged. Content and
    /// ListContent are returned only on Ok. On failure the caller gets the result, key and message
    /// and no content.
    /// </summary>
    private async Task<AccountDbQueryRpcResponse> AccountDbQueryEventHandler(AccountDbQueryEvent accountDbQueryEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            tenantProvider.SetTenantId(accountDbQueryEvent.TenantId);

            var response = await mediator.Send(new AccountDbQueryCommandRequest
            {
                Content = accountDbQueryEvent.Content,
                DbQueryType = accountDbQueryEvent.DbQueryType,
                Credentials = accountDbQueryEvent.Credentials,
                AccountId = accountDbQueryEvent.AccountId
            }, cancellationToken);

            return response.Result == HandlerResponse.ResultType.Ok
                ? new AccountDbQueryRpcResponse
                {
                    Result = RpcResponse.ResultType.Ok,
                    Content = response.Content,
                    ListContent = response.ListContent
                }
                : new AccountDbQueryRpcResponse
                {
                    Result = (RpcResponse.ResultType)response.Result,
                    ResponseKey = response.ResponseKey,
                    ResponseMessage = response.ResponseMessage
                };
        }
        catch (OperationCanceledException operationCanceledException)
        {
            Log.Information(operationCanceledException, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<AccountDbQueryRpcResponse>();
        }
        catch (Exception exception)
        {
            Log.Error(exception, $"Unable to handle {nameof(AccountDbQueryEvent)}");
            return CreateInternalErrorRpcResponse<AccountDbQueryRpcResponse>();
        }
    }

    /// <summary>
    /// Like the add handler, copies every field, including ContentCollection, ProtocolType and
    /// VendorType, whatever the result. A failed enumeration therefore still returns whatever the
    /// command handler put in those fields.
    /// </summary>
    private async Task<EnumerateAccountAvailableStorageUnitsRequestRpcResponse> EnumerateAccountAvailableStorageUnitsRequestEventHandler(EnumerateAccountAvailableStorageUnitsRequestEvent enumerateAccountContentRequestEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            tenantProvider.SetTenantId(enumerateAccountContentRequestEvent.TenantId);

            var response = await mediator.Send(new EnumerateAccountAvailableStorageUnitsCommandRequest()
            {
                AccountId = enumerateAccountContentRequestEvent.AccountId
            }, cancellationToken);

            // The Result cast relies on the same numeric mapping between the two ResultType enums
            // as the other handlers.
            return new EnumerateAccountAvailableStorageUnitsRequestRpcResponse()
            {
                Result = (RpcResponse.ResultType)response.Result,
                ResponseKey = response.ResponseKey,
                ResponseMessage = response.ResponseMessage,
                ContentCollection = response.ContentCollection,
                ProtocolType = response.ProtocolType,
                VendorType = response.VendorType
            };

        }
        catch (OperationCanceledException operationCanceledException)
        {
            Log.Information(operationCanceledException, CancelledMessageTemplate);
            return CreateOperationCancelledRpcResponse<EnumerateAccountAvailableStorageUnitsRequestRpcResponse>();
        }
        catch (Exception exception)
        {
            Log.Error(exception, $"Unable to handle {nameof(EnumerateAccountAvailableStorageUnitsRequestEvent)}");
            return CreateInternalErrorRpcResponse<EnumerateAccountAvailableStorageUnitsRequestRpcResponse>();
        }
    }

    /// <summary>
    /// The mediator's response is discarded, and both catches only log. A failed or cancelled
    /// autodiscovery start leaves no trace for the publisher beyond the log entry.
    /// </summary>
    private async Task StartAccountAutodiscoveryEventHandler(StartAccountAutodiscoveryEvent startAccountAutodiscoveryEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            using var scope = _serviceScopeFactory.CreateScope();

            var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
            var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            tenantProvider.SetTenantId(startAccountAutodiscoveryEvent.TenantId);

            // GroupId is forwarded along with the protocol, vendor and credentials chosen by the
            // event's sender.
            await mediator.Send(new StartAccountAutodiscoveryCommandRequest()
            {
                AccountId = startAccountAutodiscoveryEvent.AccountId,
                ProtocolType = startAccountAutodiscoveryEvent.ProtocolType,
                VendorType = startAccountAutodiscoveryEvent.VendorType,
                Credentials = startAccountAutodiscoveryEvent.Credentials,
                GroupId = startAccountAutodiscoveryEvent.GroupId,
            }, cancellationToken);

        }
        catch (OperationCanceledException operationCanceledException)
        {
            Log.Information(operationCanceledException, CancelledMessageTemplate);
        }
        catch (Exception exception)
        {
            Log.Error(exception, $"Unable to handle {nameof(StartAccountAutodiscoveryEvent)}");
        }
    }

    /// <summary>
    /// The new() constraint lets one factory build any RpcResponse subtype. Only the three base
    /// fields are set, so subtype-specific fields such as Account or AccountId keep their defaults.
    /// </summary>
    private static T CreateOperationCancelledRpcResponse<T>() where T : RpcResponse, new() => new()
    {
        Result = RpcResponse.ResultType.Cancelled,
        ResponseKey = "REST_API_MSG_REST_API_MSG_OPERATION_CANCELLED",
        ResponseMessage = CancelledMessageTemplate
    };

    /// <summary>
    /// The response holds only a fixed key and message. The exception details go to the log entry
    /// written by the calling catch block and never reach the RPC caller.
    /// </summary>
    private static T CreateInternalErrorRpcResponse<T>() where T : RpcResponse, new() => new()
    {
        Result = RpcResponse.ResultType.Error,
        ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
        ResponseMessage = "An error has occurred"
    };
}
