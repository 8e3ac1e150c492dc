/*
 * Handles the checklist events arriving from the event bus. When a storage is added, it creates a
 * default checklist for that storage. When a storage is deleted, it deletes the storage's
 * checklist. On command, it verifies a checklist, switches a checklist on or off, or enables all
 * of its items. Most handlers return an RpcResponse to the sender, whose Result, and for some
 * failures a localization key and message, explains the outcome. GetSecurityChecklist is shared by
 * the verify and enable-all handlers; it rejects checklists that are missing or disabled.
 * Verification itself is delegated to a validator built per storage by the factory.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdcs.security.checklist.service
{
    public sealed class SecurityChecklistService : ISecurityChecklistService
    {
        private readonly IEventBusService _eventBusService;
        private readonly ISecurityChecklistProvider _securityChecklistProvider;
        private readonly IStorageProvider _storageProvider;
        private readonly IStorageSecurityChecklistValidatorFactory _storageSecurityChecklistValidatorFactory;

        public SecurityChecklistService(
            IEventBusService eventBusService,
             ISecurityChecklistProvider securityChecklistProvider,
             IStorageProvider storageProvider,
             IStorageSecurityChecklistValidatorFactory storageSecurityChecklistValidatorFactory
        )
        {
            // All four dependencies are required, and a null one throws here.
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _securityChecklistProvider = securityChecklistProvider ?? throw new ArgumentNullException(nameof(securityChecklistProvider));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _storageSecurityChecklistValidatorFactory = storageSecurityChecklistValidatorFactory ?? throw new ArgumentNullException(nameof(storageSecurityChecklistValidatorFactory));
        }

        /// <summary>
        /// Registers one handler per event type; the subscription methods are called in sequence on
        /// each start.
        /// </summary>
        public void OnStarted(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _eventBusService.SubscribeToStorageAdded(StorageAddedEventHandler, cancellationToken);
            _eventBusService.SubscribeToStorageDeleted(StorageDeletedEventHandler, cancellationToken);
            _eventBusService.SubscribeToVerifySecurityChecklist(VerifySecurityChecklistEventHandler, cancellationToken);
            _eventBusService.SubscribeToUpdateSecurityChecklistActivation(UpdateSecurityChecklistActivationEventHandler, cancellationToken);
            _eventBusService.SubscribeToEnableAllSecurityChecklistItems(EnableAllSecurityChecklistItemsHandler, cancellationToken);
        }

        /// <summary>
        /// Handles the storage-added event in five outcomes. A checklist left over for a storage
        /// that no longer exists is deleted, and the result is Failed. A missing storage gives
        /// Failed. A storage that is not AmazonS3 gives Failed. An existing checklist gives Success
        /// without any change. Otherwise a default checklist is added, and the result is Success.
        /// </summary>
        private async Task<RpcResponse> StorageAddedEventHandler(StorageAddedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var storage = await _storageProvider.GetById(message.StorageId, cancellationToken).ConfigureAwait(false);
            var securityChecklist = await _securityChecklistProvider.GetByStorageId(message.StorageId, cancellationToken).ConfigureAwait(false);

            // This case must come before the plain storage-null check; otherwise the leftover
            // checklist would never be deleted.
            if (storage == null && securityChecklist != null)
            {
                await _securityChecklistProvider.DeleteById(securityChecklist.Id, cancellationToken).ConfigureAwait(false);
                Log.Information("StorageAddedEventHandler: Security checklist for storage (storageId: {storageId}) already existed and it was deleted.", message.StorageId);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Failed
                };
            }

            if (storage == null)
            {
                Log.Information("StorageAddedEventHandler: Storage (storageId: {storageId}) not found", message.StorageId);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Failed
                };
            }

            if (storage.StorageType.VendorType != StorageVendorType.AmazonS3)
            {
                var logInfo = storage.GetLogInfo();
                Log.Information("StorageAddedEventHandler: Storage " + logInfo.Template + " not valid. Security checklist is supported for AmazonS3 only.", logInfo.DataObjects);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Failed
                };
            }

            // A repeated event for the same storage finds the checklist it created earlier and
            // reports Success, so adding is idempotent.
            if (securityChecklist != null)
            {
                Log.Information("StorageAddedEventHandler: Security checklist for storage (storageId: {storageId}) already exists.", message.StorageId);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Success
                };
            }

            // The default AmazonS3 checklist is built for this storage id, and only then saved by
            // AddSecurityChecklist.
            var securityCheckList = AmazonS3SecurityChecklistHelper.GetDefaultAmazonSecurityChecklist(message.StorageId);
            await AddSecurityChecklist(securityCheckList, storage, cancellationToken).ConfigureAwait(false);
            return new RpcResponse
            {
                Result = RpcResponse.ResultType.Success
            };
        }

        private async Task StorageDeletedEventHandler(StorageDeletedEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The provider reports success as a bool. A false result is only logged, because this
            // event has no reply to carry a failure back.
            var result = await _securityChecklistProvider.DeleteByStorageId(message.StorageId, cancellationToken).ConfigureAwait(false);
            if (!result)
            {
                Log.Error("StorageDeletedEventHandler: There was an error at deleting the security checklist for storage (storageId: {storageId}). Security checklist might be missing for this storage.", message.StorageId);
                return;
            }

            Log.Information("StorageDeletedEventHandler: Security checklist for storage (storageId: {storageId}) was deleted successfully.", message.StorageId);
        }

        /// <summary>
        /// Verifies a checklist that exists and is enabled. Creating the validator catches only
        /// SecurityChecklistException, and that case returns Failed. Exceptions thrown during
        /// verification itself are not caught here.
        /// </summary>
        private async Task<RpcResponse> VerifySecurityChecklistEventHandler(VerifySecurityChecklistRpcEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The storage is loaded before the checklist checks, and is passed unchecked to the
            // factory and used for log info.
            var storage = await _storageProvider.GetById(message.StorageId, cancellationToken).ConfigureAwait(false);
            var (securityChecklist, response) = await GetSecurityChecklist(message.StorageId, cancellationToken).ConfigureAwait(false);

            // A missing or disabled checklist returns GetSecurityChecklist's plain RpcResponse
            // with its localization key, rather than a VerifySecurityChecklistRpcResponse.
            if (response.Result != RpcResponse.ResultType.Success)
            {
                return response;
            }

            IStorageSecurityChecklistValidator storageSecurityChecklistValidator;
            try
            {
                // The factory picks the validator from the storage and the checklist; it can
                // reject the pair with SecurityChecklistException.
                storageSecurityChecklistValidator = _storageSecurityChecklistValidatorFactory.CreateStorageSecurityChecklistValidator(storage, securityChecklist);
            }
            catch (SecurityChecklistException ex)
            {
                var logInfo = storage.GetLogInfo();
                Log.Error(ex, "Failed to create security checklist service for storage " + logInfo.Template, logInfo.DataObjects);
                return new VerifySecurityChecklistRpcResponse
                {
                    Result = RpcResponse.ResultType.Failed
                };
            }

            await storageSecurityChecklistValidator.VerifySecurityChecklist(cancellationToken).ConfigureAwait(false);
            Log.Information("VerifySecurityChecklistEventHandler: The security checklist for storage (ID: {storageId}) was verified successfully.", message.StorageId);
            return new VerifySecurityChecklistRpcResponse
            {
                Result = RpcResponse.ResultType.Success
            };
        }

        /// <summary>
        /// Looks the checklist up directly instead of through GetSecurityChecklist, which fails on
        /// a disabled checklist and so would block enabling one.
        /// </summary>
        private async Task<RpcResponse> UpdateSecurityChecklistActivationEventHandler(UpdateSecurityChecklistActivationRpcEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            SecurityChecklist securityChecklist = await _securityChecklistProvider.GetByStorageId(message.StorageId, cancellationToken).ConfigureAwait(false);
            if (securityChecklist is null)
            {
                Log.Error("UpdateSecurityChecklistActivationEventHandler: A security checklist for storage (storageId: {storageId}) does not exist.", message.StorageId);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Failed,
                    ResponseKey = UiLocalizationKey.FailedToPerformActionOnSecurityChecklistNotFound,
                    ResponseMessage = UiLocalizationMessage.FailedToPerformActionOnSecurityChecklistNotFound
                };
            }

            // The provider is called only when the requested state differs from the stored one. A
            // request for the current state returns Success without writing anything.
            if (securityChecklist.IsEnabled != message.IsEnabled)
            {
                if (await _securityChecklistProvider.UpdateActivationState(securityChecklist.Id, message.IsEnabled, cancellationToken).ConfigureAwait(false))
                {
                    Log.Information("UpdateSecurityChecklistActivationEventHandler: Security checklist with id " + securityChecklist.Id + " was successfully " + (message.IsEnabled ? "enabled." : "disabled."));
                    return new RpcResponse
                    {
                        Result = RpcResponse.ResultType.Success
                    };
                }

                Log.Information("UpdateSecurityChecklistActivationEventHandler: Failed to update the activation for security checklist with id " + securityChecklist.Id + ".");
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Failed,
                    ResponseKey = UiLocalizationKey.FailedToPerformActionOnSecurityChecklist,
                    ResponseMessage = UiLocalizationMessage.FailedToPerformActionOnSecurityChecklist
                };
            }

            // Reaching here means the checklist is already in the requested state.
            Log.Information("UpdateSecurityChecklistActivationEventHandler: Security checklist with id " + securityChecklist.Id + " is already " + (message.IsEnabled ? "enabled." : "disabled."));
            return new RpcResponse
            {
                Result = RpcResponse.ResultType.Success
            };
        }

        /// <summary>
        /// Enables all items of a checklist that must exist and already be enabled. It returns
        /// Failed with a localization key when the checklist is rejected or when the provider
        /// reports false.
        /// </summary>
        private async Task<RpcResponse> EnableAllSecurityChecklistItemsHandler(EnableAllSecurityChecklistItemsRpcEvent message, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var (securityChecklist, response) = await GetSecurityChecklist(message.StorageId, cancellationToken).ConfigureAwait(false);
            if (response.Result != RpcResponse.ResultType.Success)
            {
                return response;
            }

            // The provider enables the items by checklist id and reports success as a bool; the
            // in-memory checklist is not changed here.
            var res = await _securityChecklistProvider.EnableAllSecurityChecklistItems(securityChecklist.Id, cancellationToken).ConfigureAwait(false);
            if (res)
            {
                Log.Information("EnableAllSecurityChecklistItemsHandler: All security checklist items were successfully enabled for security checklist with id " + securityChecklist.Id);
                return new RpcResponse
                {
                    Result = RpcResponse.ResultType.Success
                };
            }

            Log.Error("EnableAllSecurityChecklistItemsHandler: There was an error while enabling all security checklist items for security checklist with id " + securityChecklist.Id);
            return new RpcResponse
            {
                Result = RpcResponse.ResultType.Failed,
                ResponseKey = UiLocalizationKey.FailedToPerformActionOnSecurityChecklist,
                ResponseMessage = UiLocalizationMessage.FailedToPerformActionOnSecurityChecklist
            };
        }

        /// <summary>
        /// Saves the new checklist and logs using the storage's log info. It is used only after
        /// StorageAddedEventHandler has ruled out an existing checklist.
        /// </summary>
        private async Task AddSecurityChecklist(SecurityChecklist securityChecklist, Storage storage, CancellationToken cancellationToken)
        {
            await _securityChecklistProvider.Add(securityChecklist, cancellationToken).ConfigureAwait(false);
            var logInfo = storage.GetLogInfo();
            Log.Information("StorageAddedEventHandler: A security checklist for storage " + logInfo.Template + " was added successfully.", logInfo.DataObjects);
        }

        /// <summary>
        /// Returns a pair whose response tells callers whether the checklist can be used. A missing
        /// checklist gives null with Failed and the NotFound key. A disabled one gives the
        /// checklist with Failed and the NotEnabled key. An enabled one gives the checklist with
        /// Success. Callers must check the response before using the checklist.
        /// </summary>
        private async Task<(SecurityChecklist securityChecklist, RpcResponse response)> GetSecurityChecklist(string storageId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            SecurityChecklist securityChecklist = await _securityChecklistProvider.GetByStorageId(storageId, cancellationToken).ConfigureAwait(false);
            if (securityChecklist is null)
            {
                Log.Information("SecurityChecklistService: A security checklist for storage (ID: {storageId}) does not exist", storageId);
                return (
                    null,
                        new RpcResponse
                        {
                            Result = RpcResponse.ResultType.Failed,
                            ResponseKey = UiLocalizationKey.FailedToPerformActionOnSecurityChecklistNotFound,
                            ResponseMessage = UiLocalizationMessage.FailedToPerformActionOnSecurityChecklistNotFound
                        }
                );
            }

            if (securityChecklist.IsEnabled)
            {
                return (securityChecklist, new RpcResponse
                {
                    Result = RpcResponse.ResultType.Success
                });
            }

            // The disabled checklist is still returned alongside Failed, but the shown callers
            // stop at the response and never use it.
            Log.Error("SecurityChecklistService: The security checklist for storage (ID: {storageId}) is not enabled", storageId);
            return (securityChecklist, new RpcResponse
            {
                Result = RpcResponse.ResultType.Failed,
                ResponseKey = UiLocalizationKey.FailedToPerformActionOnSecurityChecklistNotEnabled,
                ResponseMessage = UiLocalizationMessage.FailedToPerformActionOnSecurityChecklistNotEnabled
            });
        }
    }
}
