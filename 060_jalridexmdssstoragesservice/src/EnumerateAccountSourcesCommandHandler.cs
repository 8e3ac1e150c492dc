/*
 * Lists the sources reachable through a stored account by sending its decrypted credentials over
 * the event bus. Handle loads the account, rejects disabled protocol types, works out a vendor
 * type, decrypts the credentials for the current tenant and publishes one RPC with the request's
 * JSON content. Each guard returns a response with its own key instead of throwing. The RPC
 * reply's result, key, message and sources are copied to the caller.
 */
using MediatR;
using System.Linq;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdss.database.common;
using Serilog;

namespace jalridex.mdss.storages.service;

internal sealed class EnumerateAccountSourcesCommandHandler(
    IEventBusService eventBusService,
    IAccountRepository accountRepository,
    IServiceScopeFactory serviceScopeFactory,
    IEventBusTenantProvider eventBusTenantProvider,
    IStorageRepository storageRepository)
    : IRequestHandler<EnumerateAccountSourcesCommandRequest, EnumerateAccountSourcesCommandResponse>
{
    private IEventBusService _eventBusService = eventBusService;
    private IAccountRepository _accountRepository = accountRepository;
    private IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory;
    private IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;
    private IStorageRepository _storageRepository = storageRepository;

    public async Task<EnumerateAccountSourcesCommandResponse> Handle(EnumerateAccountSourcesCommandRequest request,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var account = await _accountRepository.GetById(request.AccountId, cancellationToken);

        // A missing account returns Error rather than NotFound, under a key worded for storages.
        if (account == null)
        {
            return new EnumerateAccountSourcesCommandResponse
            {
                Result = HandlerResponse.ResultType.Error,
                ResponseKey = "REST_API_MSG_ENUMERATE_STORAGE_USERS_FAILED_STORAGE_NOT_FOUND",
                ResponseMessage = "We were unable to find this storage. Please make sure a valid connection exists"
            };
        }

        // Linked storages are loaded only as a fallback source for the vendor type when the
        // account has none.
        var linkedStorages = await _storageRepository.GetByAccountId(account.Id, cancellationToken);

        var protocolType = account.ProtocolType;

        if (!protocolType.IsProtocolTypeEnabled())
        {
            return new EnumerateAccountSourcesCommandResponse
            {
                Result = HandlerResponse.ResultType.ValidationError,
                ResponseKey = "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED",
                ResponseMessage = "Unable to perform action. The requested storage type is not enabled."
            };
        }

        // Null only when neither the account nor any linked storage provides a vendor type.
        var vendorType = GetVendorType(account, linkedStorages);

        if (vendorType == null)
        {
            return new EnumerateAccountSourcesCommandResponse
            {
                Result = HandlerResponse.ResultType.ValidationError,
                ResponseKey = "REST_API_MSG_FAILED_ACTION_VENDOR_TYPE_NOT_SET",
                ResponseMessage = "Unable to perform action. The vendor type is not set"
            };
        }

        // Decryption uses the tenant from the event bus provider. A null, empty or whitespace
        // result stops the request with a generic error.
        var credentials = CredentialHelper.ProcessCredentials(account.Credentials, _serviceScopeFactory, CredentialAction.Decrypt, _eventBusTenantProvider.TenantId);

        if (string.IsNullOrWhiteSpace(credentials))
        {
            return new EnumerateAccountSourcesCommandResponse
            {
                Result = HandlerResponse.ResultType.ValidationError,
                ResponseKey = "REST_API_MSG_AN_ERROR_OCCURRED",
                ResponseMessage = "An error has occurred"
            };
        }

        // The event carries the decrypted credentials, and the request's Content element is
        // forwarded untouched.
        var eventResponse = await _eventBusService.PublishEnumerateAccountSourcesRpcEvent(
        new EnumerateAccountSourcesEvent
        {
            AccountMessage = new AccountMessage
            {
                Credentials = credentials
            },
            ProtocolType = protocolType,
            VendorType = vendorType.Value,
            Content = request.Content,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // A failed reply is logged but not replaced, so the caller receives the RPC's own result,
        // key, message and sources.
        if (eventResponse.Result != RpcResponse.ResultType.Success)
        {
            Log.Error("Failed to enumerate account sources");
        }

        return new EnumerateAccountSourcesCommandResponse
        {
            Result = (HandlerResponse.ResultType)eventResponse.Result,
            ResponseKey = eventResponse.ResponseKey,
            ResponseMessage = eventResponse.ResponseMessage,
            Sources = eventResponse.Sources
        };
    }

    /// <summary>
    /// The account's own vendor type wins. Otherwise the first linked storage in repository order
    /// supplies it: with storages A and B returned in that order, A's vendor is used.
    /// </summary>
    private static VendorType? GetVendorType(AccountSql account, IEnumerable<StorageSql> storages)
    {
        if (account.VendorType != null)
        {
            return account.VendorType;
        }

        var linkedStorage = storages.FirstOrDefault();
        if (linkedStorage != null)
        {
            // The storage's vendor value is converted to VendorType by its numeric value.
            return (VendorType)linkedStorage.VendorType;
        }

        return null;
    }
}
