/*
 * Updates an existing storage record and returns the old and new versions serialized as JSON, or
 * an error response carrying a result, a key and a message. `Handle` loads the stored row first.
 * When only the group changes, it writes just the group, refreshes the cache, logs the change and
 * publishes an updated event. Otherwise it checks the protocol and the name, resolves the account,
 * and asks a worker over the event bus to validate and build the updated storage. After that,
 * `PerformFinalUpdate` validates the result as a workflow destination, writes it with a row count,
 * invalidates the cache, and logs and publishes the change.
 */
using MediatR;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;
using static jalridex.mdcs.common.HandlerResponse;

namespace jalridex.mdss.storages.service;

/// <summary>
/// Handles the <see cref="UpdateStorageCommandRequest"/>.
/// </summary>
internal sealed class UpdateStorageCommandHandler : IRequestHandler<UpdateStorageCommandRequest, UpdateStorageCommandResponse>
{
    private IEventBusService _eventBusService;
    private IMediator _mediator;
    private ICachedProvider<AccountDto> _accountCachedProvider;
    private IStorageRepository _storageRepository;
    private readonly IStorageLogService _storageLogService;
    private readonly ICachedProvider<NewStorage> _storageCachedProvider;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    /// <summary>
    /// A Serilog named placeholder spliced into the template at the RPC failure log; the RPC
    /// response message is appended to the data objects as its value.
    /// </summary>
    private const string ErrorMessageLogTemplate = "{errorMessage}";

    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateStorageCommandHandler"/> class.
    /// </summary>
    /// <param name="eventBusService">The <see cref="IEventBusService"/>.</param>
    /// <param name="mediator">The <see cref="IMediator"/>.</param>
    /// <param name="accountCachedProvider">The <see cref="ICachedProvider{T}"/> of <see cref="AccountDto"/>.</param>
    /// <param name="storageRepository">The <see cref="IStorageRepository"/>.</param>
    /// <param name="storageLogService">The <see cref="IStorageLogService"/>.</param>
    public UpdateStorageCommandHandler(IEventBusService eventBusService, IMediator mediator, ICachedProvider<AccountDto> accountCachedProvider,
        IStorageRepository storageRepository, IStorageLogService storageLogService, ICachedProvider<NewStorage> storageCachedProvider, IEventBusTenantProvider eventBusTenantProvider)
    {
        _eventBusService = eventBusService;
        _mediator = mediator;
        _accountCachedProvider = accountCachedProvider;
        _storageRepository = storageRepository;
        _storageLogService = storageLogService;
        _storageCachedProvider = storageCachedProvider;
        _eventBusTenantProvider = eventBusTenantProvider;
    }
    /// <summary>
    /// Order matters: the not-found check, the group-only shortcut, protocol, name, account, RPC
    /// validation, storage type, then the final write. Each failure returns at once, so later steps
    /// and their side effects never run.
    /// </summary>
    public async Task<UpdateStorageCommandResponse> Handle(UpdateStorageCommandRequest request, CancellationToken cancellationToken)
    {
        // Throws before any repository or bus call, so a cancelled request does no I/O.
        cancellationToken.ThrowIfCancellationRequested();
        // Each error log below prefixes its message with this template and passes its data
        // objects; the not-found log also appends the storage ID.
        var logInfo = request.StorageInformation.GetLogInfo();
        var oldStorageSql = await _storageRepository.GetById(request.StorageId, cancellationToken);
        if (oldStorageSql == null)
            return HandleStorageNotFound(request, logInfo);

        // Shortcut taken only when no account ID is sent, a non-blank group ID differs from the
        // stored one and nothing else is asked to change. It skips the protocol check, the name
        // check, the remote validation and the workflow-destination check, and writes only the group.
        if (IsOnlyGroupIdUpdateRequested(request, oldStorageSql))
        {
            // The `!` holds because `IsOnlyGroupIdUpdateRequested` already rejected a null or
            // blank group ID.
            var onlyGroupUpdated = await _storageRepository.Update(request.StorageId, StorageUpdateDefinitions.UpdateGroup(request.StorageInformation.GroupId!), cancellationToken);
            if (!onlyGroupUpdated)
                return CreateErrorResponse(ResultType.Error, "REST_API_MSG_UPDATE_STORAGE_FAILED_CANNOT_UPDATE_DB_ENTRY", "Unable to update storage. There was a problem with the database");
            // Built from the row read before the write, so `OldStorage` carries the previous
            // group.
            var onlyGroupDto = oldStorageSql.ToDtoNonNull();
            // Invalidating before the read means the response, the log and the event are built
            // from the entry read after the write, not the one cached before it.
            await _storageCachedProvider.InvalidateEntry(request.StorageId, cancellationToken);
            var invalidated = await _storageCachedProvider.GetById(request.StorageId, cancellationToken);
            NewStorage? updatedEntity = invalidated;
            await _storageLogService.LogUpdateStorage(updatedEntity, request.UserInfo, cancellationToken);
            // Unlike the full path, this shortcut publishes no test-storage event.
            await _eventBusService.PublishStorageUpdatedEvent(new StorageUpdatedEvent
            {
                StorageId = request.StorageId,
                Storage = updatedEntity,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
            return new UpdateStorageCommandResponse
            {
                Result = ResultType.Ok,
                UpdatedStorage = JsonParser<NewStorage>.Serialize(updatedEntity),
                OldStorage = JsonParser<NewStorage>.Serialize(onlyGroupDto)
            };
        }

        var protocolType = (ProtocolType)oldStorageSql.ProtocolType;
        var vendorType = (VendorType)oldStorageSql.VendorType;
        if (!protocolType.IsProtocolTypeEnabled())
        {
            Log.Error("Storage " + logInfo.Template + " cannot be updated. Protocol is not enabled.", logInfo.DataObjects);
            return CreateErrorResponse(ResultType.Error, "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED", "Unable to perform action. The requested storage type is not enabled.");
        }
        // Every storage is loaded once; the list serves both the name check and the comparison set
        // sent to the worker.
        var existingStorageSqls = await _storageRepository.GetAll(cancellationToken);
        var existingStorages = existingStorageSqls.Select(x => x.ToStorageMessage()).ToList();
        // The check is skipped for a null name and excludes the storage itself, so keeping its own
        // name passes. The comparison is ordinal: if storage 7 is named "Archive", renaming
        // storage 5 to "Archive" fails, but "archive" passes.
        if (request.StorageInformation.Name != null && existingStorages.Any(s => s.Id != oldStorageSql.Id && s.Name == request.StorageInformation.Name))
        {
            Log.Error("Storage " + logInfo.Template + " cannot be updated. Name already exists.", logInfo.DataObjects);
            return CreateErrorResponse(ResultType.Error, "REST_API_MSG_FAILED_ACTION_STORAGE_WITH_SAME_NAME_EXISTS", "Unable to perform action. A storage with the same name already exists");
        }

        request.StorageInformation.ProtocolType = protocolType;
        request.StorageInformation.VendorType = vendorType;
        // A blank or whitespace account ID keeps the stored account, so it does not clear the
        // account.
        var accountId = string.IsNullOrWhiteSpace(request.StorageInformation.AccountId)
            ? oldStorageSql.AccountId
            : request.StorageInformation.AccountId;
        var accountDto = await _accountCachedProvider.GetById(accountId, cancellationToken);

        // Vendors whose bucket names must be globally unique are compared against every storage of
        // that vendor; other vendors are compared only against storages of the same account.
        var sameAccountStorages = request.StorageInformation.VendorType.HasGloballyUniqueBucketName()
            ? existingStorages.GetSameVendorTypeStorages(request.StorageInformation.VendorType)
            : existingStorages.GetSameAccountStorages(accountId);

        if (accountDto == null)
            return CreateErrorResponse(ResultType.NotFound, "REST_API_MSG_GET_ACCOUNT_BY_ID_FAILED_ACCOUNT_NOT_FOUND", "Failed to retrieve an account using the provided account ID. Account could not be found");

        var accountMessage = accountDto.ToAccountMessage();

        var (rpcSucceeded, errorResponse, rpcUpdatedStorageMessage) = await TryPublishAndParseRpc(
            request, accountMessage, oldStorageSql, sameAccountStorages, protocolType, logInfo, cancellationToken);

        // `errorResponse` is set whenever `rpcSucceeded` is false, which is the only way this
        // branch returns it.
        if (!rpcSucceeded || rpcUpdatedStorageMessage == null)
            return errorResponse!;

        // Maps the storage type named in the worker's reply to a concrete type; an unknown type
        // ends with a generic error before anything is written.
        var entityType = StoragesHelper.GetNewStorageType(rpcUpdatedStorageMessage.StorageType);
        if (entityType == null)
        {
            Log.Error("Storage " + logInfo.Template + " could not be updated. Failed to deserialize storage type information.", logInfo.DataObjects);
            return CreateErrorResponse(ResultType.Error, "REST_API_MSG_AN_ERROR_OCCURRED", "An error has occurred");
        }

        return await PerformFinalUpdate(request, oldStorageSql, rpcUpdatedStorageMessage, accountDto, entityType, logInfo, cancellationToken);
    }

    private static bool IsOnlyGroupIdUpdateRequested(UpdateStorageCommandRequest request, StorageSql oldStorageSql)
    {
        // string.Equals here is ordinal, so a group ID that differs only by case counts as a
        // change. A null name, source or workflow keeps the stored one; any other change takes the
        // full, validated update.
        return string.IsNullOrWhiteSpace(request.StorageInformation.AccountId)
               && !string.IsNullOrWhiteSpace(request.StorageInformation.GroupId)
               && !string.Equals(request.StorageInformation.GroupId, oldStorageSql.GroupId)
               && (request.StorageInformation.Name == null || request.StorageInformation.Name == oldStorageSql.Name)
               && (request.StorageInformation.Source == null || request.StorageInformation.Source == oldStorageSql.Source)
               && (request.StorageInformation.WorkflowId == null || request.StorageInformation.WorkflowId == oldStorageSql.DefaultWorkflowId)
               && request.StorageInformation.StorageFunctionality == oldStorageSql.StorageFunctionality;
    }

    private static UpdateStorageCommandResponse HandleStorageNotFound(UpdateStorageCommandRequest request, TemplateLog logInfo)
    {
        Log.Error("Storage " + logInfo.Template + " cannot be updated. Storage with id {storageId} was not found.", logInfo.DataObjects.Append(request.StorageId).ToArray());
        return CreateErrorResponse(ResultType.NotFound, "REST_API_MSG_UPDATE_STORAGE_FAILED_STORAGE_NOT_FOUND", "Unable to update storage. The requested storage was not found");
    }


    /// <summary>
    /// Sends the request data, the old storage, the account and the comparison list in one RPC. It
    /// returns success with the updated storage, or failure with a ready error response. A reply
    /// counts as failed unless its result is Ok and it carries an updated storage.
    /// </summary>
    private async Task<(bool SucceedStatus, UpdateStorageCommandResponse? Response, StorageMessage? Storage)> TryPublishAndParseRpc(
        UpdateStorageCommandRequest request, AccountMessage accountMessage, StorageSql oldStorageSql,
        IEnumerable<StorageMessage> sameAccountStorages, ProtocolType protocolType, TemplateLog logInfo, CancellationToken cancellationToken)
    {
        var editStorageRpcResponse = await _eventBusService.PublishEditStorageRpcEvent(new EditStorageEvent
            {
                StorageInformation = request.StorageInformation,
                Storage = oldStorageSql.ToStorageMessage(),
                AccountMessage = accountMessage,
                ExistingStorages = sameAccountStorages,
                ProtocolType = protocolType,
                TenantId = _eventBusTenantProvider.TenantId
            }, cancellationToken);
        if (editStorageRpcResponse.Result != RpcResponse.ResultType.Ok || editStorageRpcResponse.UpdatedStorage == null)
        {
            // A null message becomes an empty string, so the placeholder still gets a value.
            Log.Error($"Received error while validating storage {logInfo.Template}. Error: {ErrorMessageLogTemplate}.", logInfo.DataObjects.Append(editStorageRpcResponse.ResponseMessage ?? string.Empty).ToArray());
            // The cast is by numeric value, so the RPC result becomes the handler result with the
            // same underlying number; the key and message pass through unchanged.
            return (false, CreateErrorResponse((HandlerResponse.ResultType)editStorageRpcResponse.Result, editStorageRpcResponse.ResponseKey, editStorageRpcResponse.ResponseMessage), null);
        }
        return (true, null, editStorageRpcResponse.UpdatedStorage);
    }

    private async Task<UpdateStorageCommandResponse> PerformFinalUpdate(UpdateStorageCommandRequest request, StorageSql oldStorageSql, StorageMessage storageMessage, AccountDto accountDto,
        NewStorageType storageType, TemplateLog logInfo, CancellationToken cancellationToken)
    {
        // Group and account are taken from the worker's reply, not the request, so whatever the
        // worker resolved is what gets saved.
        var groupId = storageMessage.GroupId;
        var accountId = storageMessage.AccountId;
        var newStorageSql = StoragesHelper.CreateNewUpdatedStorageSql(storageMessage, storageType, oldStorageSql, groupId, accountId, request);

        // Validation runs on the candidate row with the account's credentials before any write, so
        // a rejected destination leaves the database and cache untouched.
        var validateAsWorkflowsDestination = await _mediator.Send(new ValidateStorageAsWorkflowsDestinationCommandRequest
        {
            Storage = newStorageSql.ToDto(),
            Credentials = accountDto.Credentials
        }, cancellationToken);

        if (validateAsWorkflowsDestination.Result != ResultType.Ok)
            return CreateErrorResponse(validateAsWorkflowsDestination);

        // The cache entry is dropped right after the write attempt, before the result is checked,
        // so it is cleared even when the write fails.
        var (result, rowsModified) = await _storageRepository.UpdateWithCount(oldStorageSql.Id, StorageUpdateDefinitions.Update(newStorageSql), cancellationToken);
        await _storageCachedProvider.InvalidateEntry(oldStorageSql.Id, cancellationToken);

        if (!result)
        {
            Log.Error("Storage " + logInfo.Template + " could not be updated in the database.", logInfo.DataObjects);
            return CreateErrorResponse(ResultType.Error, "REST_API_MSG_UPDATE_STORAGE_FAILED_CANNOT_UPDATE_DB_ENTRY", "Unable to update storage. There was a problem with the database");
        }

        var dtoNewStorage = newStorageSql.ToDto();
        var dtoOldStorage = oldStorageSql.ToDto();

        // When the write succeeded but changed no rows, it returns Ok with a not-modified key and
        // skips the log, the updated event and the test event.
        if (rowsModified == 0)
        {
            return new UpdateStorageCommandResponse
            {
                Result = ResultType.Ok,
                UpdatedStorage = JsonParser<NewStorage>.Serialize(dtoNewStorage),
                OldStorage = JsonParser<NewStorage>.Serialize(dtoOldStorage),
                ResponseKey = "REST_API_MSG_STORAGE_CONFIGURATION_NOT_MODIFIED",
                ResponseMessage = "Storage configuration was not modified"
            };
        }

        // These three follow only a write that changed at least one row; the log and the updated
        // event use the DTO built from the new row.
        await _storageLogService.LogUpdateStorage(dtoNewStorage, request.UserInfo, cancellationToken);

        await _eventBusService.PublishStorageUpdatedEvent(new StorageUpdatedEvent
        {
            StorageId = newStorageSql.Id,
            Storage = dtoNewStorage,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);

        // The storage is saved NotTested again; its worker tests it, as after an add.
        await _eventBusService.PublishTestStorageEvent(newStorageSql, accountDto.ToAccountMessage(), request.StorageInformation.ProtocolType,
            _eventBusTenantProvider.TenantId, cancellationToken);

        return new UpdateStorageCommandResponse
        {
            Result = ResultType.Ok,
            UpdatedStorage = JsonParser<NewStorage>.Serialize(dtoNewStorage),
            OldStorage = JsonParser<NewStorage>.Serialize(dtoOldStorage)
        };
    }

    /// <summary>
    /// Used for failures detected in this handler; only the result, key and message are set, and
    /// both storage fields stay unset.
    /// </summary>
    private static UpdateStorageCommandResponse CreateErrorResponse(ResultType result, string responseKey, string responseMessage)
    {
        return new UpdateStorageCommandResponse
        {
            Result = result,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage
        };
    }

    private static UpdateStorageCommandResponse CreateErrorResponse(HandlerResponse handlerResponse)
    {
        return new UpdateStorageCommandResponse
        {
            Result = handlerResponse.Result,
            ResponseKey = handlerResponse.ResponseKey,
            ResponseMessage = handlerResponse.ResponseMessage,
            ResponseMessageParams = handlerResponse.ResponseMessageParams
        };
    }
}
