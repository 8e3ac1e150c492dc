/*
 * Handles an add-storage request in a fixed order: it rejects a disabled protocol or a duplicate
 * name, loads the account, asks an event-bus RPC to validate the storage, then saves it, logs the
 * addition and publishes a test event. The storage list is read once in Handle. It then feeds the
 * name check, the comparison set sent over RPC and the IsFirstStorage flag of the success
 * response. Rejections and a failed insert come back as error responses rather than exceptions.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.storages;
using Serilog;

namespace jalridex.mdss.storages.service;

/// <summary>
/// MediatR uses this as the handler for AddStorageCommandRequest; its five injected services are
/// used only by Handle and AddStorages.
/// </summary>
internal sealed class AddStorageEventCommandHandler : IRequestHandler<AddStorageCommandRequest, AddStorageCommandResponse>
{
    private IEventBusService eventBusService;
    private ICachedProvider<AccountDto> accountCachedProvider;
    private IStorageRepository storageRepository;
    private IStorageLogService storageLogService;
    private IEventBusTenantProvider eventBusTenantProvider;
    private const string ErrorMessageLogTemplate = "{errorMessage}";
    public AddStorageEventCommandHandler(IEventBusService eventBusService, ICachedProvider<AccountDto> accountCachedProvider, IStorageRepository storageRepository, IStorageLogService storageLogService, IEventBusTenantProvider eventBusTenantProvider)
    {
        this.eventBusService = eventBusService;
        this.accountCachedProvider = accountCachedProvider;
        this.storageRepository = storageRepository;
        this.storageLogService = storageLogService;
        this.eventBusTenantProvider = eventBusTenantProvider;
    }
    
    /// <summary>
    /// Because each check returns early, a request rejected by the protocol, name or account check
    /// never reaches the event bus.
    /// </summary>
    public async Task<AddStorageCommandResponse> Handle(AddStorageCommandRequest request, CancellationToken cancellationToken)
    {
        // Cancellation is checked explicitly only here; after this the token is passed on to each
        // async call.
        cancellationToken.ThrowIfCancellationRequested();
        // Every Log.Error in this class uses this template and its values, so each message names
        // the storage the same way.
        var storageLogInfo = request.StorageInformation.GetLogInfo();
        if (!request.StorageInformation.ProtocolType.IsProtocolTypeEnabled())
        {
            Log.Error("Storage " + storageLogInfo.Template + " cannot be created. Protocol is not enabled.", storageLogInfo.DataObjects);
            return CreateErrorResponse(HandlerResponse.ResultType.NotEnabled, "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED", "Unable to perform action. The requested storage type is not enabled.");
        }
        
        // The full list is read as messages once, before the insert, so it never contains the
        // storage being added.
        var existingStorages = (await storageRepository.GetAll(cancellationToken)).Select(x => x.ToStorageMessage()).ToList();
        
        // A duplicate name is reported with ResultType.NotEnabled, the same result as a disabled
        // protocol, and differs only in its response key.
        if (existingStorages.DoesStorageWithSameNameAlreadyExist(request.StorageInformation.Name))
        {
            Log.Error("Storage " + storageLogInfo.Template + " cannot be created. Name already exists.", storageLogInfo.DataObjects);
            return CreateErrorResponse(HandlerResponse.ResultType.NotEnabled, "REST_API_MSG_FAILED_ACTION_STORAGE_WITH_SAME_NAME_EXISTS", "Unable to perform action. A storage with the same name already exists");
        }

        // When HasGloballyUniqueBucketName is true, the comparison set is every existing storage
        // of that vendor type, across accounts; otherwise it is only the requested account's
        // storages. Either set is sent as SameAccountStorages.
        var sameAccountOrVendorStorages =  request.StorageInformation.VendorType.HasGloballyUniqueBucketName() ? existingStorages.GetSameVendorTypeStorages(request.StorageInformation.VendorType)
            : existingStorages.GetSameAccountStorages(request.StorageInformation.AccountId);
        
        var accountDto = await accountCachedProvider.GetById(request.StorageInformation.AccountId, cancellationToken);
        
        // A missing account returns ResultType.NoData, and unlike the other rejections it writes
        // no log line.
        if (accountDto is null)
        {
            return CreateErrorResponse(HandlerResponse.ResultType.NoData, "REST_API_MSG_GET_ACCOUNT_BY_ID_FAILED_ACCOUNT_NOT_FOUND", "Failed to retrieve an account using the provided account ID. Account could not be found");
        }
        
        var accountMessage = accountDto.ToAccountMessage();
        
        // TenantId comes from eventBusTenantProvider, not from the request.
        var createEvent = new CreateStorageEvent { StorageInformation = request.StorageInformation, AccountMessage = accountMessage, SameAccountStorages  = sameAccountOrVendorStorages, ProtocolType = request.StorageInformation.ProtocolType, TenantId = eventBusTenantProvider.TenantId }; 
        
        var rpcResponse = await eventBusService.PublishCreateStorageRpcEvent(createEvent, cancellationToken);
        // A Success reply without a StorageMessage also counts as failure, so AddStorages always
        // receives a non-null message.
        if (rpcResponse.Result != RpcResponse.ResultType.Success || rpcResponse.StorageMessage is null)
        {
            // The RPC error text is appended as the last template value, filling {errorMessage}; a
            // null message is logged as an empty string.
            Log.Error("Received error while validating storage " + storageLogInfo.Template + ". Error: {errorMessage}.", [.. storageLogInfo.DataObjects, rpcResponse.ResponseMessage ?? string.Empty]);
            // The RPC result is cast directly to HandlerResponse.ResultType, so the mapping relies
            // on the two enums sharing numeric values.
            return CreateErrorResponse((HandlerResponse.ResultType)rpcResponse.Result, rpcResponse.ResponseKey, rpcResponse.ResponseMessage);
        }
        
        return await AddStorages(request, existingStorages, rpcResponse.StorageMessage, accountMessage, storageLogInfo, cancellationToken);
    }

    /// <summary>
    /// Builds the database row from the RPC-validated StorageMessage; only the account and workflow
    /// IDs come from the original request.
    /// </summary>
    private async Task<AddStorageCommandResponse> AddStorages(AddStorageCommandRequest request, IReadOnlyCollection<StorageMessage> existingStorages, 
        StorageMessage storageMessage, AccountMessage accountMessage, TemplateLog storageLogInfo, CancellationToken cancellationToken)
    {
        var storageType = StoragesHelper.GetNewStorageType(storageMessage.StorageType);
        // This path returns NotEnabled with no response key or message, unlike the other error
        // responses.
        if (storageType is null)
        {
            Log.Error("Storage " + storageLogInfo.Template + " could not be created. Failed to deserialize storage type information.", storageLogInfo.DataObjects);
            return new AddStorageCommandResponse { Result = HandlerResponse.ResultType.NotEnabled };
        }

        // The group ID is taken from the RPC reply, not from the request.
        var groupId = storageMessage.GroupId;

        var accountId = request.StorageInformation.AccountId;

        var workflowId = request.StorageInformation.WorkflowId;

        // Add storage
        var newStorageSql = StoragesHelper.CreateNewStorageSql(storageMessage, storageType, groupId, accountId, workflowId);

        // When Add returns false, the function returns before the storage log and test event, so
        // neither is produced for a storage that was not stored.
        if (!await storageRepository.Add(newStorageSql, cancellationToken))
        {
            Log.Error("Storage " + storageLogInfo.Template + " could not be added to the database. Failed to add storage to database.", storageLogInfo.DataObjects);
            return CreateErrorResponse(HandlerResponse.ResultType.NotEnabled, "REST_API_MSG_FAILED_TO_ADD_STORAGE_TO_DATABASE", "Failed to add storage to database.");
        }

        // The log entry is written only after the insert succeeds.
        await storageLogService.LogAddStorage(newStorageSql.ToDto(), request.UserInfo, cancellationToken);

        // The storage is saved NotTested; its worker tests it.
        await eventBusService.PublishTestStorageEvent(newStorageSql, accountMessage, request.StorageInformation.ProtocolType,
            eventBusTenantProvider.TenantId, cancellationToken);

        return CreateSuccessResponse(newStorageSql.ToDto(), existingStorages);
    }

    /// <summary>
    /// Storage and IsFirstStorage stay null on every response built here.
    /// </summary>
    public static AddStorageCommandResponse CreateErrorResponse(HandlerResponse.ResultType result, string responseKey, string responseMessage)
    {
        return new AddStorageCommandResponse {
            Result = result,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }

    /// <summary>
    /// IsFirstStorage counts every storage read before the insert, not only the account's. For
    /// example, an empty GetAll gives Count 0, so the flag is true. A null serialization result
    /// becomes an empty string.
    /// </summary>
    public static AddStorageCommandResponse CreateSuccessResponse(NewStorage newStorageModel, IReadOnlyCollection<StorageMessage>  existingStorages)
    {
        return new AddStorageCommandResponse {
            Result = HandlerResponse.ResultType.Success,
            Storage = JsonParser<NewStorage>.Serialize(newStorageModel) ?? string.Empty,
            IsFirstStorage = existingStorages.Count == 0
        };
    }
}
