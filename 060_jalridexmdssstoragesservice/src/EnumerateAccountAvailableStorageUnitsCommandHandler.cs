/*
 * Lists the storage units an account can reach by asking a remote service over the event bus. The
 * handler loads the account and its storages, decrypts the stored credentials for the current
 * tenant, checks that the account's protocol module is enabled, then publishes an RPC event and
 * waits for its reply. A failed reply is passed back as is; on success the reply's content is
 * returned with the protocol and a vendor type resolved by GetVendorType. No try/catch is present,
 * so exceptions and cancellation propagate to the MediatR caller.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

internal sealed class EnumerateAccountAvailableStorageUnitsCommandHandler : IRequestHandler<EnumerateAccountAvailableStorageUnitsCommandRequest, EnumerateAccountAvailableStorageUnitsCommandResponse>
{
    private readonly IAccountRepository _accountRepository;
    private readonly IEventBusService _eventBusService;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IStorageRepository _storageRepository;

    public EnumerateAccountAvailableStorageUnitsCommandHandler(IAccountRepository accountRepository, IEventBusService eventBusService, IServiceScopeFactory serviceScopeFactory, IEventBusTenantProvider eventBusTenantProvider, IStorageRepository storageRepository)
    {
        _accountRepository = accountRepository;
        _eventBusService = eventBusService;
        _serviceScopeFactory = serviceScopeFactory;
        _eventBusTenantProvider = eventBusTenantProvider;
        _storageRepository = storageRepository;
    }

    public async Task<EnumerateAccountAvailableStorageUnitsCommandResponse> Handle(EnumerateAccountAvailableStorageUnitsCommandRequest request, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();


        var account = await _accountRepository.GetById(request.AccountId, cancellationToken);

        if (account == null)
        {
            return new EnumerateAccountAvailableStorageUnitsCommandResponse()
            {
                Result = HandlerResponse.ResultType.InvalidInput,
                ResponseKey = "REST_API_MSG_ENUMERATE_ACCOUNT_STORAGES_FAILED_ACCOUNT_NOT_FOUND",
                ResponseMessage = "We were unable to find this account. Please make sure a valid connection exists"
            };
        }

        // Storages are loaded here, before the credential and protocol checks, and are used only
        // as the second source in GetVendorType.
        var storages = await _storageRepository.GetByAccountId(account.Id, cancellationToken);
        // Decryption runs for the tenant given by the provider, and a null result is treated as
        // failure.
        var storageCredentials = CredentialHelper.ProcessCredentials(account.Credentials, _serviceScopeFactory, CredentialAction.DecryptCredentials, _eventBusTenantProvider.TenantId);

        if (storageCredentials == null)
        {
            return new EnumerateAccountAvailableStorageUnitsCommandResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_FAILED_ACTION_DECRYPT_CREDENTIALS",
                ResponseMessage = "Unable to decrypt credentials"
            };
        }

        var protocolType = account.ProtocolType;

        if (!IsProtocolTypeEnabled(protocolType))
        {
            return new EnumerateAccountAvailableStorageUnitsCommandResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED",
                ResponseMessage = "Unable to perform action. The requested storage type is not enabled."
            };
        }

        var enumerateAccountAvailableStorageUnitsRpcResponse = await _eventBusService.PublishEnumerateAccountAvailableStorageUnitsRpcEvent(new EnumerateAccountAvailableStorageUnitsEvent()
        {
            ProtocolType = protocolType,
            Credentials = storageCredentials,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // The RPC result is cast to HandlerResponse.ResultType by its numeric value, so the two
        // enums must keep matching numbers for the status to carry over; key and message are
        // copied from the reply.
        if (enumerateAccountAvailableStorageUnitsRpcResponse.Result != RpcResponse.ResultType.Ok)
        {
            return new EnumerateAccountAvailableStorageUnitsCommandResponse()
            {
                Result = (HandlerResponse.ResultType)enumerateAccountAvailableStorageUnitsRpcResponse.Result,
                ResponseKey = enumerateAccountAvailableStorageUnitsRpcResponse.ResponseKey,
                ResponseMessage = enumerateAccountAvailableStorageUnitsRpcResponse.ResponseMessage
            };
        }

        // Resolved after the RPC call, so a missing vendor type discards an otherwise successful
        // reply and returns Failed.
        var vendorType = GetVendorType(account, storages);

        if (vendorType == null)
        {
            return new EnumerateAccountAvailableStorageUnitsCommandResponse()
            {
                Result = HandlerResponse.ResultType.Failed,
                ResponseKey = "REST_API_MSG_FAILED_ACTION_VENDOR_TYPE_NOT_SET",
                ResponseMessage = "Unable to perform action. The vendor type is not set"
            };
        }

        return new EnumerateAccountAvailableStorageUnitsCommandResponse()
        {
            Result = (HandlerResponse.ResultType)enumerateAccountAvailableStorageUnitsRpcResponse.Result,
            ResponseKey = enumerateAccountAvailableStorageUnitsRpcResponse.ResponseKey,
            ResponseMessage = enumerateAccountAvailableStorageUnitsRpcResponse.ResponseMessage,
            ContentCollection = enumerateAccountAvailableStorageUnitsRpcResponse.ContentCollection,
            ProtocolType = (int)protocolType,
            VendorType = (int)vendorType.Value
        };
    }

    /// <summary>
    /// Picks the vendor in order of precedence: the account's own VendorType, then the first
    /// storage's value cast to VendorType, then a default derived from the protocol. For example,
    /// an account with no VendorType, no storages and ProtocolType.Smb yields SmbCompatible; any
    /// protocol outside the four listed yields null.
    /// </summary>
    private static VendorType? GetVendorType(AccountSql account, IEnumerable<StorageSql> storages)
    {
        var vendorType = account.VendorType;

        if (vendorType != null)
        {
            return account.VendorType;
        }

        var firstStorage = storages.FirstOrDefault();
        if (firstStorage != null)
        {
            return (VendorType)firstStorage.VendorType;
        }

        vendorType = account.ProtocolType switch
        {
            ProtocolType.AwsSdk => (VendorType?)VendorType.AmazonS3,
            ProtocolType.AzureBlobSdk => (VendorType?)VendorType.AzureBlob,
            ProtocolType.Smb => (VendorType?)VendorType.SmbCompatible,
            ProtocolType.Ftp => (VendorType?)VendorType.Ftp,
            _ => null
        };

        return vendorType;
    }

    private static bool IsProtocolTypeEnabled(ProtocolType protocolType)
    {
        // The enum's integer value is looked up in the configured list of enabled modules, so a
        // protocol absent from that list is refused before any event is published.
        return CommonEnvironmentVariable.EnabledModules.Contains((int)protocolType);
    }
}
