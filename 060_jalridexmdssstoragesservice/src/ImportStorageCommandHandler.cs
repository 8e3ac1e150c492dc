/*
 * Imports one storage from serialized metadata. Handle deserializes it, checks that its account
 * and group exist and that its protocol type is enabled, and rejects an id already in the
 * database. It then asks another service over the event bus whether its configuration is unique,
 * and only then adds it and writes an audit entry. Each failed check logs and returns an Error
 * response at once; the helpers return null to mean "continue". A name clash is not an error: the
 * helper suffixes the name on the DTO itself, so the suffixed name is what gets stored.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.logging.client;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;
using NewStorage = jalridex.mdss.core.infrastructure.NewStorage;

namespace jalridex.mdss.storages.service;

internal sealed class ImportStorageCommandHandler
    : IRequestHandler<ImportStorageCommandRequest, ImportStorageCommandResponse>
{
    private IEventBusService _eventBusService;
    private IAccountRepository _accountRepository;
    private IGroupRepository _groupRepository;
    private IStorageRepository _storageRepository;
    private IStorageLogService _storageLogService;
    private IEventBusTenantProvider _eventBusTenantProvider;

    /// <summary>
    /// Serilog placeholder appended after the storage log template, so the RPC error message is
    /// logged as a named property.
    /// </summary>
    private const string ErrorMessageLogTemplate = "{errorMessage}";

    public ImportStorageCommandHandler(
        IEventBusService eventBusService,
        IAccountRepository accountRepository,
        IGroupRepository groupRepository,
        IStorageRepository storageRepository,
        IStorageLogService storageLogService,
        IEventBusTenantProvider eventBusTenantProvider
    )
    {
        _eventBusService = eventBusService;
        _accountRepository = accountRepository;
        _groupRepository = groupRepository;
        _storageRepository = storageRepository;
        _storageLogService = storageLogService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public async Task<ImportStorageCommandResponse> Handle(
        ImportStorageCommandRequest request,
        CancellationToken cancellationToken
    )
    {
        // Cancellation is checked only here; later steps just pass the token to the awaited calls.
        cancellationToken.ThrowIfCancellationRequested();

        var storageDto = JsonParser<NewStorage>.Deserialize(request.StorageMetadata);
        if (storageDto is null)
        {
            Log.Error("Cannot import storage because storage metadata cannot be deserialized.");
            return new ImportStorageCommandResponse { Result = HandlerResponse.ResultType.Error };
        }
        // The template fragment is spliced into each message, and DataObjects supplies the values
        // for its placeholders in order.
        var logInfo = storageDto.GetLogInfo();

        var account = await _accountRepository.GetById(storageDto.AccountId, cancellationToken);
        if (account is null)
        {
            Log.Error(
                @$"Storage {logInfo.Template} cannot be imported. The specified account does not exist",
                logInfo.DataObjects
            );
            return new ImportStorageCommandResponse { Result = HandlerResponse.ResultType.Error };
        }

        var group = await _groupRepository.GetById(storageDto.GroupId, cancellationToken);
        if (group is null)
        {
            Log.Error(
                $"Storage {logInfo.Template} cannot be imported. The specified group does not exist",
                logInfo.DataObjects
            );
            return new ImportStorageCommandResponse { Result = HandlerResponse.ResultType.Error };
        }

        // Unlike the account and group checks, this failure gives the caller a response key and
        // message.
        if (!storageDto.StorageType.ProtocolType.IsProtocolTypeEnabled())
        {
            Log.Error(
                $"Storage {logInfo.Template} cannot be Imported. Protocol is not enabled.",
                logInfo.DataObjects
            );

            return CreateErrorResponse(
                HandlerResponse.ResultType.Error,
                "REST_API_MSG_FAILED_ACTION_PROTOCOL_TYPE_NOT_ENABLED",
                "Unable to perform action. The requested storage type is not enabled."
            );
        }

        // The lookup is by the incoming Id, so importing the same storage again is rejected before
        // the full storage list is loaded.
        var existingStorageWithSameName = await CheckStorageInDb(
            storageDto.Id,
            _storageRepository,
            cancellationToken
        );
        if (existingStorageWithSameName is not null)
        {
            return existingStorageWithSameName;
        }

        // The full list is loaded once and serves both the uniqueness check and IsFirstStorage.
        IEnumerable<StorageSql> allStoragesSql = await _storageRepository.GetAll(cancellationToken);
        var allStorages = allStoragesSql.Select(x => x.ToStorageMessage()).ToList();

        var verifyStorageUniquenessResponse = await ValidateStorageUniqueness(
            allStorages,
            storageDto,
            cancellationToken
        );

        if (verifyStorageUniquenessResponse is not null)
        {
            return verifyStorageUniquenessResponse;
        }

        // Converted only after ValidateStorageUniqueness, so any name suffix it added is carried
        // into the stored entity.
        var storageSql = storageDto.ToEntity();

        if (!await _storageRepository.Add(storageSql, cancellationToken))
        {
            Log.Error($"{logInfo.Template} was not imported.", logInfo.DataObjects);
            return new ImportStorageCommandResponse { Result = HandlerResponse.ResultType.Error };
        }

        // Written only after Add succeeds, from the stored entity, so it reflects a renamed name.
        await _storageLogService.LogAddStorage(storageSql.ToDto(), request.UserInfo, cancellationToken);

        // IsFirstStorage comes from the list read before Add, so a count of 0 there makes it true.
        return new ImportStorageCommandResponse
        {
            Result = HandlerResponse.ResultType.Success,
            ImportedStorageId = storageSql.Id,
            IsFirstStorage = allStorages.Count == 0,
        };
    }

    /// <summary>
    /// Returns null when the storage may be added, otherwise the response to send back. An existing
    /// name leads to a rename, not a rejection: with "Backup" present, the new storage becomes
    /// "Backup_" followed by a version 7 GUID. The configuration check is sent by RPC with only the
    /// storages of the same account.
    /// </summary>
    private async Task<ImportStorageCommandResponse?> ValidateStorageUniqueness(
        IReadOnlyCollection<StorageMessage> existingStorages,
        NewStorage storageDto,
        CancellationToken cancellationToken
    )
    {
        if (existingStorages.DoesStorageWithSameNameAlreadyExist(storageDto.Name))
        {
            storageDto.Name = $"{storageDto.Name}_{Guid.CreateVersion7()}";
        }

        var protocolType = (ProtocolType)storageDto.StorageType.ProtocolType;
        var logInfo = storageDto.GetLogInfo();
        var sameAccountStorages = existingStorages.GetSameAccountStorages(storageDto.AccountId);

        var response = await _eventBusService.PublishVerifyStorageUniquenessRpcEvent(
            StoragesHelper.CreateVerifyStorageUniquenessEvent(
                storageDto,
                sameAccountStorages,
                protocolType,
                _eventBusTenantProvider.TenantId
            ),
            cancellationToken
        );

        // A failed RPC is passed through with its key and message; the result is cast between the
        // two enums by underlying value.
        if (response.Result != RpcResponse.ResultType.Success)
        {
            Log.Error(
                $"Received error while validating storage uniqueness for {logInfo.Template}. Error: {ErrorMessageLogTemplate}.",
                logInfo.DataObjects.Append(response.ResponseMessage ?? string.Empty).ToArray()
            );
            return CreateErrorResponse((HandlerResponse.ResultType)response.Result, response.ResponseKey, response.ResponseMessage);
        }

        // A successful RPC that reports a duplicate configuration fails without a response key.
        if (!response.IsUnique)
        {
            Log.Error(
                $"Storage {logInfo.Template} already exists and it has the same configuration.",
                logInfo.DataObjects
            );
            return new ImportStorageCommandResponse { Result = HandlerResponse.ResultType.Error };
        }

        return null;
    }

    /// <summary>
    /// Returns null when no storage has this id, otherwise an Error response whose key and message
    /// speak of a same-name conflict.
    /// </summary>
    private static async Task<ImportStorageCommandResponse?> CheckStorageInDb(
        string storageId,
        IStorageRepository _storageRepository,
        CancellationToken cancellationToken
    )
    {
        var storage = (await _storageRepository.GetById(storageId, cancellationToken))?.ToDto();
        if (storage is null)
        {
            return null;
        }
        var logInfo = storage.GetLogInfo();
        Log.Error($"Storage {logInfo.Template} already exists.", logInfo.DataObjects);
        return new ImportStorageCommandResponse
        {
            Result = HandlerResponse.ResultType.Error,
            ResponseKey = "REST_API_MSG_FAILED_ACTION_STORAGE_WITH_SAME_NAME_EXISTS",
            ResponseMessage = "Unable to perform action. A storage with the same name already exists",
        };
    }

    /// <summary>
    /// Used both for the local protocol failure and for failed RPC results passed through.
    /// </summary>
    private static ImportStorageCommandResponse CreateErrorResponse(
        HandlerResponse.ResultType result,
        string responseKey,
        string responseMessage
    )
    {
        return new ImportStorageCommandResponse
        {
            Result = result,
            ResponseKey = responseKey,
            ResponseMessage = responseMessage,
        };
    }
}
