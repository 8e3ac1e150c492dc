/*
 * Turns storage add and update requests that arrive on the event bus into validated,
 * connection-tested storage records. For an add or update request, it checks that the protocol
 * module is enabled and the name is unique among the tenant's storages. It then publishes a
 * validation event carrying the existing storages of the same vendor type. When the matching
 * validation-finished event comes back, it converts the storage type, tests the connection over an
 * RPC call, and writes or updates the storage row with the test outcome. It then records a storage
 * log entry attributed to the system user. Each event opens its own DI scope and sets the tenant
 * on it before any repository, cache or bus call.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using Serilog;
using Serilog.Context;
using System.Text.Json;

namespace jalridex.mdss.storages.service
{
    /// <summary>
    /// Event-driven storage intake: request events start a validation round trip, and
    /// validation-finished events complete it by persisting the storage.
    /// </summary>
    internal sealed class AutodiscoveryService(IServiceScopeFactory serviceScopeFactory,
        IEventBusService eventBusService) : IAutodiscoveryService
    {
        /// <summary>
        /// Both dependencies outlive any single event; everything tenant-specific is resolved per
        /// event from a fresh scope created by this factory.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory = serviceScopeFactory ?? throw new ArgumentNullException(nameof(serviceScopeFactory));
        private readonly IEventBusService _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));

        /// <summary>
        /// Registers the three event handlers on the bus; until this has run, none of the request
        /// or validation-finished events reach this class.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            // Checked before any subscription, so a token that is already cancelled throws to the
            // caller instead of leaving a partial set of subscriptions.
            cancellationToken.ThrowIfCancellationRequested();

            await _eventBusService.SubscribeToValidateStorageFinishedEvent(ValidateStorageFinishedEventHandler, cancellationToken);
            await _eventBusService.SubscribeToAddStorageRequestEvent(AddStorageRequestEventHandler, cancellationToken);
            await _eventBusService.SubscribeToUpdateStorageRequestEvent(UpdateStorageRequestEventHandler, cancellationToken);
        }

        /// <summary>
        /// Second half of the round trip: receives the validator's verdict and branches to create
        /// or update based on whether the validated message carries an id.
        /// </summary>
        private async Task ValidateStorageFinishedEventHandler(ValidateStorageFinishedEvent validateStorageFinishedEvent, CancellationToken cancellationToken)
        {
            // This check is outside the try block, so an already-cancelled token propagates to the
            // bus rather than being logged as a cancellation.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // A new scope per event gives scoped services, such as the tenant provider and
                // repositories, fresh instances, so tenant state does not carry over between
                // events.
                using var scope = _serviceScopeFactory.CreateScope();

                AutodiscoveryServiceContext context = new(scope);
                // The tenant must be set before the context's repositories, caches or bus tenant
                // provider are used, or they would act without this event's tenant.
                context.TenantProvider.SetTenantId(validateStorageFinishedEvent.TenantId);

                // A failed validation, or a success with no storage message, ends handling here
                // with only a log entry; nothing is persisted.
                if (validateStorageFinishedEvent.Response.Result != AsyncResponse.ResultType.Success || validateStorageFinishedEvent.StorageMessage == null)
                {
                    Log.Error("Storage cannot be validated. Error: {ErrorMessage}.", validateStorageFinishedEvent.Response.ResponseMessage);
                    return;
                }

                // The storage type from the bus message is converted to the persisted type shape;
                // a null result means the conversion failed and the event is dropped.
                var newStorageType = GetNewStorageType(validateStorageFinishedEvent.StorageMessage.StorageType);

                if (newStorageType == null)
                {
                    Log.Error("Storage cannot be validated. Failed to deserialize storage type information.");
                    return;
                }

                // An empty or whitespace id means the validated storage has never been stored, so
                // it is created; any other id refers to an existing row to update.
                if (string.IsNullOrWhiteSpace(validateStorageFinishedEvent.StorageMessage.Id))
                {
                    await ValidateStorageFinishedCreateStorage(validateStorageFinishedEvent, newStorageType, context, cancellationToken);
                }
                else
                {
                    await ValidateStorageFinishedUpdateStorage(validateStorageFinishedEvent, newStorageType, context, cancellationToken);
                }
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(operationCanceledException, "Operation was cancelled");
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unable to handle ValidateStorageFinishedEvent");
            }
        }

        /// <summary>
        /// First half of the add flow: rejects the request early or publishes a
        /// ValidateStorageEvent; the actual insert happens later in
        /// ValidateStorageFinishedCreateStorage.
        /// </summary>
        private async Task AddStorageRequestEventHandler(AddStorageRequestEvent addStorageRequestEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                using var scope = _serviceScopeFactory.CreateScope();

                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var eventBusTenantProvider = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
                var storageRepository = scope.ServiceProvider.GetRequiredService<IStorageRepository>();
                // Setting the tenant after resolving services is enough because only later calls,
                // such as GetAll and the bus tenant id, depend on it.
                tenantProvider.SetTenantId(addStorageRequestEvent.TenantId);

                var logInfo = addStorageRequestEvent.StorageInformation.GetLogInfo();

                var protocolType = addStorageRequestEvent.StorageInformation.ProtocolType;
                // The protocol's numeric value must appear in the enabled module list; otherwise
                // the request is logged and dropped without a reply event.
                if (!IsProtocolTypeEnabled(protocolType))
                {
                    Log.Error("Storage " + logInfo.Template + " cannot be created. Protocol is not enabled.", logInfo.DataObjects);
                    return;
                }

                var existingStorages = await GetExistingStorages(storageRepository, cancellationToken);

                // Name uniqueness is case-insensitive, so adding "Archive" fails when "archive"
                // already exists.
                if (DoesStorageWithSameNameAlreadyExist(existingStorages, addStorageRequestEvent.StorageInformation.Name))
                {
                    Log.Error("Storage " + logInfo.Template + " cannot be created. Name already exists.", logInfo.DataObjects);
                    return;
                }

                // The validator receives only storages with the same vendor type as the request,
                // compared by integer value.
                List<StorageMessage> sameVendorTypeStorages = GetSameVendorTypeStorages(existingStorages, addStorageRequestEvent.StorageInformation.VendorType);

                await _eventBusService.PublishValidateStorageEvent(new ValidateStorageEvent
                {
                    StorageInformation = addStorageRequestEvent.StorageInformation,
                    SameVendorTypeStorages = sameVendorTypeStorages,
                    ProtocolType = protocolType,
                    GroupId = addStorageRequestEvent.GroupId,
                    AccountId = addStorageRequestEvent.AccountId,
                    TenantId = eventBusTenantProvider.TenantId,
                }, cancellationToken);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(operationCanceledException, "Operation was cancelled");
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unable to handle AddStorageRequestEvent");
            }
        }


        /// <summary>
        /// Mirrors the add handler, but excludes the storage being replaced from the name check and
        /// attaches that outdated storage to the validation event.
        /// </summary>
        private async Task UpdateStorageRequestEventHandler(UpdateStorageRequestEvent updateStorageRequestEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                using var scope = _serviceScopeFactory.CreateScope();

                var tenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                var eventBusTenantProvider = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
                var storageRepository = scope.ServiceProvider.GetRequiredService<IStorageRepository>();
                tenantProvider.SetTenantId(updateStorageRequestEvent.TenantId);

                var logInfo = updateStorageRequestEvent.StorageInformation.GetLogInfo();

                var protocolType = updateStorageRequestEvent.StorageInformation.ProtocolType;
                if (!IsProtocolTypeEnabled(protocolType))
                {
                    Log.Error(
                        "Storage " + logInfo.Template + " cannot be created. Protocol is not enabled.",
                        logInfo.DataObjects);
                    return;
                }

                var existingStorages = await GetExistingStorages(storageRepository, cancellationToken);

                // Example: renaming storage id "s1" from "Main" to "MAIN" passes, because the only
                // name match has id "s1", which is the excluded outdated id.
                if (DoesStorageWithSameNameAlreadyExistExceptId(existingStorages, updateStorageRequestEvent.StorageInformation.Name, updateStorageRequestEvent.OutdatedStorageId))
                {
                    Log.Error(
                        "Storage " + logInfo.Template + " cannot be created. Name already exists.",
                        logInfo.DataObjects);
                    return;
                }

                List<StorageMessage> sameVendorTypeStorages = GetSameVendorTypeStorages(existingStorages, updateStorageRequestEvent.StorageInformation.VendorType);

                // The outdated storage is located in the same in-memory list, with a
                // case-insensitive id match; if it is missing, no validation event is published.
                StorageMessage? outdatedStorage = existingStorages.FirstOrDefault(o => string.Equals(o.Id, updateStorageRequestEvent.OutdatedStorageId, StringComparison.OrdinalIgnoreCase));
                if (outdatedStorage == null)
                {
                    Log.Error(
                        $"Storage {logInfo.Template} cannot be updated. Outdated storage with id {updateStorageRequestEvent.OutdatedStorageId} was not found.",
                            logInfo.DataObjects);
                    return;
                }

                await _eventBusService.PublishValidateStorageEvent(new ValidateStorageEvent
                {
                    StorageInformation = updateStorageRequestEvent.StorageInformation,
                    SameVendorTypeStorages = sameVendorTypeStorages,
                    ProtocolType = protocolType,
                    OutdatedStorage = outdatedStorage,
                    GroupId = updateStorageRequestEvent.GroupId,
                    AccountId = updateStorageRequestEvent.AccountId,
                    TenantId = eventBusTenantProvider.TenantId,
                }, cancellationToken);
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(operationCanceledException, "Operation was cancelled");
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Unable to handle UpdateStorageRequestEvent");
            }
        }

        /// <summary>
        /// Completes an add: builds a new row, tests the connection through an RPC round trip,
        /// stores the row with the test outcome, then writes the add log.
        /// </summary>
        private async Task ValidateStorageFinishedCreateStorage(ValidateStorageFinishedEvent validateStorageFinishedEvent, NewStorageType storageType, AutodiscoveryServiceContext context, CancellationToken cancellationToken)
        {
            if (validateStorageFinishedEvent.Response.Result != AsyncResponse.ResultType.Success || validateStorageFinishedEvent.StorageMessage == null)
            {
                Log.Error("Storage cannot be validated. Error: {ErrorMessage}.", validateStorageFinishedEvent.Response.ResponseMessage);
                return;
            }

            // The row gets fresh ids here, and the test event below carries that new id as
            // StorageId.
            StorageSql newStorageSql = CreateNewAddedStorageSql(validateStorageFinishedEvent, storageType);
            // The account is read through the cache provider; a missing account ends the flow
            // before any connection test or insert.
            AccountDto? accountCore = await context.AccountCachedProvider.GetById(newStorageSql.AccountId, cancellationToken);
            AccountMessage? accountMessage = accountCore.ToAccountMessage();

            if (accountMessage == null)
            {
                return;
            }

            var tenantId = context.EventBusTenantProvider.TenantId;

            // This awaits an RPC reply, so the handler waits for the connection test to finish
            // before it writes anything.
            TestingStorageConnectionRpcResponse testingStorageConnectionRpcResponse = await _eventBusService.PublishTestingStorageConnectionRpcEvent(CreateTestingStorageConnectionEvent(validateStorageFinishedEvent, newStorageSql, accountMessage, tenantId), cancellationToken);
            // A failed test still stores the storage, marked Error, with the reply's ResponseKey
            // as its status message, rather than discarding it.
            if (testingStorageConnectionRpcResponse.Result != RpcResponse.ResultType.Success || testingStorageConnectionRpcResponse.StorageMessage == null)
            {
                Log.Error("Storage cannot be tested. Error: {ErrorMessage}.", testingStorageConnectionRpcResponse.ResponseMessage);

                newStorageSql.Status = StorageStatusType.Error;
                newStorageSql.StatusMessage = testingStorageConnectionRpcResponse.ResponseKey;
            }
            else
            {
                // On success, the functionality reported by the test replaces the one from
                // validation, and any earlier status message is cleared.
                newStorageSql.StorageFunctionality = testingStorageConnectionRpcResponse.StorageMessage.StorageFunctionality;
                newStorageSql.Status = StorageStatusType.Operational;
                newStorageSql.StatusMessage = string.Empty;
            }

            bool result = await context.StorageRepository.Add(newStorageSql, cancellationToken);
            if (!result)
            {
                HandleNotAddedStorage(newStorageSql);
            }

            await context.StorageLogService.LogAddStorage(newStorageSql.ToDto(), CreateUserInfo("System", "System"), cancellationToken);
        }

        /// <summary>
        /// Builds the row for a brand-new storage; Status and StatusMessage copied here are
        /// provisional and are always overwritten by the connection test result.
        /// </summary>
        private static StorageSql CreateNewAddedStorageSql(ValidateStorageFinishedEvent validateStorageFinishedEvent, NewStorageType storageType)
        {
            return new StorageSql
            {
                Name = validateStorageFinishedEvent.StorageMessage.Name,
                Source = validateStorageFinishedEvent.StorageMessage.Source,
                TypeName = storageType.Name,
                CategoryType = storageType.CategoryType,
                VendorType = storageType.VendorType,
                ProtocolType = storageType.ProtocolType,
                Status = (StorageStatusType)validateStorageFinishedEvent.StorageMessage.StorageStatus.StatusType,
                StatusMessage = validateStorageFinishedEvent.StorageMessage.StorageStatus.Message,
                StorageFunctionality = validateStorageFinishedEvent.StorageMessage.StorageFunctionality,
                GroupId = validateStorageFinishedEvent.GroupId,
                AccountId = validateStorageFinishedEvent.AccountId,
                ClientId = Guid.CreateVersion7().ToString(),
                Id = Guid.CreateVersion7().ToString(),
            };
        }

        /// <summary>
        /// Logs the storage's log template and values so a failed insert can be traced to the
        /// specific storage.
        /// </summary>
        private static void HandleNotAddedStorage(StorageSql newStorageSql)
        {
            var information = newStorageSql.ToDto().GetLogInfo();
            Log.Error("Storage " + information.Template + " could not be added to the database.", information.DataObjects);
        }

        /// <summary>
        /// Completes an update: loads the current row, builds its replacement under the same id,
        /// tests the connection, and writes the changes only if the row still exists.
        /// </summary>
        private async Task ValidateStorageFinishedUpdateStorage(ValidateStorageFinishedEvent validateStorageFinishedEvent, NewStorageType storageType, AutodiscoveryServiceContext context, CancellationToken cancellationToken)
        {
            if (validateStorageFinishedEvent.Response.Result != AsyncResponse.ResultType.Success || validateStorageFinishedEvent.StorageMessage == null)
            {
                Log.Error("Storage cannot be validated. Error: {ErrorMessage}.", validateStorageFinishedEvent.Response.ResponseMessage);
                return;
            }

            // The id comes from the validated message; if that row has been removed in the
            // meantime, the update is abandoned.
            StorageSql? oldStorageSql = await context.StorageRepository.GetById(validateStorageFinishedEvent.StorageMessage.Id, cancellationToken);
            if (oldStorageSql == null)
            {
                Log.Error("Storage cannot be validated. Storage with id {StorageId} was not found.", validateStorageFinishedEvent.StorageMessage.Id);
                return;
            }

            // The replacement keeps the old ClientId and the same Id, so the update targets the
            // existing row instead of creating a new one.
            StorageSql newStorageSql = CreateNewStorage(validateStorageFinishedEvent, storageType, oldStorageSql);
            AccountDto? accountCore = await context.AccountCachedProvider.GetById(newStorageSql.AccountId, cancellationToken);
            AccountMessage? accountMessage = accountCore.ToAccountMessage();

            if (accountMessage == null)
            {
                Log.Error("Storage cannot be validated. Account with id {AccountId} was not found.", newStorageSql.AccountId);
                return;
            }

            var tenantId = context.EventBusTenantProvider.TenantId;

            TestingStorageConnectionRpcResponse testingStorageConnectionRpcResponse = await _eventBusService.PublishTestingStorageConnectionRpcEvent(CreateTestingStorageConnectionEvent(validateStorageFinishedEvent, newStorageSql, accountMessage, tenantId), cancellationToken);
            // Same outcome mapping as in the create flow: failure stores Error plus ResponseKey,
            // success stores Operational with the tested functionality.
            if (testingStorageConnectionRpcResponse.Result != RpcResponse.ResultType.Success || testingStorageConnectionRpcResponse.StorageMessage == null)
            {
                Log.Error("Storage cannot be tested. Error: {ErrorMessage}.", testingStorageConnectionRpcResponse.ResponseMessage);

                newStorageSql.Status = StorageStatusType.Error;
                newStorageSql.StatusMessage = testingStorageConnectionRpcResponse.ResponseKey;
            }
            else
            {
                newStorageSql.StorageFunctionality = testingStorageConnectionRpcResponse.StorageMessage.StorageFunctionality;
                newStorageSql.Status = StorageStatusType.Operational;
                newStorageSql.StatusMessage = string.Empty;
            }

            (bool result, int rowsModified) = await context.StorageRepository.UpdateWithCount(newStorageSql.Id, StorageUpdateDefinitions.Update(newStorageSql), cancellationToken);
            // The cache entry is invalidated before the result is checked, so a later read reloads
            // the storage from the repository whatever the outcome of the update.
            await context.StorageCachedProvider.InvalidateEntry(oldStorageSql.Id, cancellationToken);
            if (!result)
            {
                var information = newStorageSql.ToDto().GetLogInfo();
                Log.Error("Storage " + information.Template + " could not be updated in the database.", information.DataObjects);
                return;
            }
            // A successful call that changed zero rows means the stored configuration already
            // matched, so no update log entry is written.
            if (rowsModified == 0)
            {
                Log.Warning("Storage configuration was not changed.");
                return;
            }

            await context.StorageLogService.LogUpdateStorage(newStorageSql.ToDto(), CreateUserInfo("System", "System"), cancellationToken);
        }

        /// <summary>
        /// Builds the user identity recorded in storage log entries; both automatic flows pass
        /// "System" for id and name.
        /// </summary>
        private static UserInfo CreateUserInfo(string userId, string userName)
        {
            return new UserInfo
            {
                UserId = userId,
                UserName = userName,
            };
        }

        /// <summary>
        /// StorageId is the new row's id: a freshly generated GUID in the create flow, or the
        /// existing id in the update flow.
        /// </summary>
        private static TestingStorageConnectionEvent CreateTestingStorageConnectionEvent(ValidateStorageFinishedEvent validateStorageFinishedEvent, StorageSql newStorageSql, AccountMessage accountMessage, string tenantId)
        {
            return new TestingStorageConnectionEvent
            {
                AccountMessage = accountMessage,
                StorageMessage = validateStorageFinishedEvent.StorageMessage,
                StorageId = newStorageSql.Id,
                GroupId = validateStorageFinishedEvent.GroupId,
                AccountId = validateStorageFinishedEvent.AccountId,
                ProtocolType = validateStorageFinishedEvent.ProtocolType,
                TenantId = tenantId
            };
        }

        /// <summary>
        /// Builds the replacement row for an update; Status starts as NotTested and is always
        /// replaced by the connection test outcome before the write.
        /// </summary>
        private static StorageSql CreateNewStorage(ValidateStorageFinishedEvent validateStorageFinishedEvent, NewStorageType storageType, StorageSql oldStorageSql)
        {
            return new StorageSql
            {
                Name = validateStorageFinishedEvent.StorageMessage.Name,
                Source = validateStorageFinishedEvent.StorageMessage.Source,
                TypeName = storageType.Name,
                CategoryType = storageType.CategoryType,
                ProtocolType = storageType.ProtocolType,
                VendorType = storageType.VendorType,
                ClientId = oldStorageSql.ClientId,
                StorageFunctionality = validateStorageFinishedEvent.StorageMessage.StorageFunctionality,
                Id = validateStorageFinishedEvent.StorageMessage.Id,

                Status = StorageStatusType.NotTested,

                GroupId = validateStorageFinishedEvent.GroupId,
                AccountId = validateStorageFinishedEvent.AccountId
            };
        }

        /// <summary>
        /// Loads every storage returned by the repository and maps each one to a bus message; the
        /// list is materialized because callers scan it several times.
        /// </summary>
        private static async Task<IReadOnlyCollection<StorageMessage>> GetExistingStorages(IStorageRepository _storageRepository, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            List<StorageSql> existingStoragesSql = (await _storageRepository.GetAll(cancellationToken)).ToList();
            List<StorageMessage> storageMessages = [];
            storageMessages.AddRange(existingStoragesSql.Select(x => x.ToStorageMessage()));

            return storageMessages.AsReadOnly();
        }

        /// <summary>
        /// Converts between the two storage type shapes with a JSON round trip, so fields match by
        /// their serialized names; a null serialization yields null.
        /// </summary>
        private static NewStorageType? GetNewStorageType(StorageType storageType)
        {
            string? newStorageTypeJson = JsonParser<StorageType>.Serialize(storageType);
            return newStorageTypeJson != null ? JsonParser<NewStorageType>.Deserialize(newStorageTypeJson) : null;
        }

        private static bool DoesStorageWithSameNameAlreadyExist(IEnumerable<StorageMessage> existingStorages, string currentStorageName)
        {
            return existingStorages.Any(s => string.Equals(s.Name, currentStorageName, StringComparison.OrdinalIgnoreCase));
        }

        private static bool DoesStorageWithSameNameAlreadyExistExceptId(IEnumerable<StorageMessage> existingStorages, string currentStorageName, string exceptionStorageId)
        {
            return existingStorages.Any(s => string.Equals(s.Name, currentStorageName, StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(s.Id, exceptionStorageId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Example: with a requested vendor type whose value is 2, only storages whose
        /// StorageType.VendorType equals 2 are kept.
        /// </summary>
        private static List<StorageMessage> GetSameVendorTypeStorages(IEnumerable<StorageMessage> existingStorages, VendorType vendorType)
        {
            return existingStorages.Where(existingStorage => existingStorage.StorageType.VendorType == (int)vendorType).ToList();
        }

        /// <summary>
        /// Compares the enum's integer value against the configured list of enabled module numbers.
        /// </summary>
        private static bool IsProtocolTypeEnabled(ProtocolType protocolType)
        {
            return CommonEnvironmentVariable.EnabledModules.Contains((int)protocolType);
        }

        /// <summary>
        /// Holds the scoped services for one validation-finished event; it is only valid while the
        /// scope that created it is alive.
        /// </summary>
        internal class AutodiscoveryServiceContext
        {
            /// <summary>
            /// These two are plain fields rather than init properties, but they are likewise
            /// assigned only in the constructor.
            /// </summary>
            internal ITenantProvider TenantProvider;
            internal IEventBusTenantProvider EventBusTenantProvider;

            /// <summary>
            /// Every service is resolved eagerly here, so a missing registration throws at
            /// construction and is caught by the handler's general catch.
            /// </summary>
            public AutodiscoveryServiceContext(IServiceScope scope)
            {
                StorageRepository = scope.ServiceProvider.GetRequiredService<IStorageRepository>();
                StorageLogService = scope.ServiceProvider.GetRequiredService<IStorageLogService>();
                AccountRepository = scope.ServiceProvider.GetRequiredService<IAccountRepository>();
                GroupRepository = scope.ServiceProvider.GetRequiredService<IGroupRepository>();
                Mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
                StorageCachedProvider = scope.ServiceProvider.GetRequiredService<ICachedProvider<NewStorage>>();
                AccountCachedProvider = scope.ServiceProvider.GetRequiredService<ICachedProvider<AccountDto>>();
                // The hash service is created from a factory, so this instance is built per
                // context rather than resolved directly from the scope.
                CacheHashService = scope.ServiceProvider.GetRequiredService<ICacheServiceFactory>().CreateHashService();
                TenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
                EventBusTenantProvider = scope.ServiceProvider.GetRequiredService<IEventBusTenantProvider>();
            }

            internal IStorageRepository StorageRepository { get; init; }
            internal IStorageLogService StorageLogService { get; init; }
            internal IAccountRepository AccountRepository { get; init; }
            internal IGroupRepository GroupRepository { get; init; }
            internal IMediator Mediator { get; init; }
            internal ICachedProvider<NewStorage> StorageCachedProvider { get; init; }
            internal ICachedProvider<AccountDto> AccountCachedProvider { get; init; }
            internal ICacheHashService CacheHashService { get; init; }
        }
    }
}
