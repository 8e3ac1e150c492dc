/*
 * Handles OneDrive remediation work that arrives on the event bus. OnStarted subscribes five
 * handlers: scan stops, object-information RPCs, remediation starts, rollback RPCs and folder
 * deletions. A remediation start is first deserialized into object, scan, storage and account
 * messages. It then gets a cancellation source registered under its event, scan and object ids,
 * and is dispatched by action type to delete, sanitization, Deep CDR handling or move, mostly
 * through MediatR commands. A failed deserialization and every outcome of the dispatch, errors
 * included, publish a RemediationActionCompletedEvent, and the registered source is removed in a
 * finally block.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdcs.microsoft;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.remediations;
using Serilog;

namespace jalridex.mdss.remediations.onedrive.service
{
    /// <summary>
    /// Every dependency is required and checked in the constructor; all fields are readonly, so any
    /// shared state lives in the injected services, chiefly the cancellation handler.
    /// </summary>
    internal sealed class RemediationActionsService : IRemediationActionsService
    {
        private readonly IEventBusService _eventBus;
        /// <summary>
        /// Holds the cancellation sources that remediation starts register and remove per event,
        /// and that scan stops clear per scan.
        /// </summary>
        private readonly ICancellationEventHandler _cancellationEventHandler;
        private readonly IObjectInformationBuilder _objectInformationBuilder;
        private readonly IMediator _mediator;
        private readonly ISanitizer _sanitizer;
        private readonly IDeepCdrObjectHandlingFactory _deepCdrObjectHandlingFactory;
        private readonly IObjectOperationsService _objectOperationsService;

        public RemediationActionsService(IEventBusService eventBus, ICancellationEventHandler cancellationEventHandler, IObjectInformationBuilder objectInformationBuilder, IMediator mediator,
            ISanitizer sanitizer, IDeepCdrObjectHandlingFactory deepCdrObjectHandlingFactory, IObjectOperationsService objectOperationsService)
        {
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _cancellationEventHandler = cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
            _objectInformationBuilder = objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _sanitizer = sanitizer ?? throw new ArgumentNullException(nameof(sanitizer));
            _deepCdrObjectHandlingFactory = deepCdrObjectHandlingFactory ?? throw new ArgumentNullException(nameof(deepCdrObjectHandlingFactory));
            _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
        }

        /// <summary>
        /// Must run before any event can be handled. Subscriptions are made one after another, so
        /// if one throws, the earlier ones stay active and the later ones are never made.
        /// Folder-deletion events go straight to the object operations service without passing
        /// through this class.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            await _eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);
            await _eventBus.SubscribeToGetObjectInformationRpcEvent(GetDownloadObjectInformationRpcEventHandler, cancellationToken).ConfigureAwait(false);
            await _eventBus.SubscribeToRemediationActionStartEvent(RemediationActionStartEventHandler, cancellationToken).ConfigureAwait(false);
            await _eventBus.SubscribeToRollbackOnSourceRpcEvent(RollbackActionRpcEventHandler, cancellationToken).ConfigureAwait(false);
            await _eventBus.SubscribeToDeleteFoldersSpecificEvent(_objectOperationsService.DeleteFoldersSpecific, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Clears every cancellation entry of the stopped scan with the flag set to true, where a
        /// finished remediation passes false. A token that is already cancelled throws first, and
        /// then nothing is cleared.
        /// </summary>
        private Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, true);
            return Task.CompletedTask;
        }

        private async Task<GetObjectInformationResponse> GetDownloadObjectInformationRpcEventHandler(GetObjectInformationRpcEvent getObjectInformationRpcEvent, CancellationToken cancellationToken)
        {
            // This check sits outside the try, so cancellation propagates to the bus instead of
            // becoming an Error response.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var getObjectInformation = JsonParser<ObjectMessage>.Deserialize(getObjectInformationRpcEvent.ObjectMetadata);
                var oneDriveStorage = JsonParser<OneDriveStorageMessage>.Deserialize(getObjectInformationRpcEvent.StorageMetadata);

                // Object and storage metadata must both parse; if either is null the caller gets
                // Error without any download information.
                if (getObjectInformation == null || oneDriveStorage == null)
                {
                    return new GetObjectInformationResponse { Result = RpcResponse.ResultType.Error };
                }

                return new GetObjectInformationResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    DownloadObjectInformation = await _objectInformationBuilder.CreateSdkDownloadObjectInformation(getObjectInformation.ObjectStorageMetadata ?? string.Empty, oneDriveStorage,
                        JsonParser<AccountMessage>.Deserialize(getObjectInformationRpcEvent.AccountMetadata), cancellationToken),
                    ObjectNameWithFolderStructure = OneDriveStorageMessage.DrivePath(getObjectInformation.Path).Path
                };
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to get object download information");
                return new GetObjectInformationResponse { Result = RpcResponse.ResultType.Error };
            }
        }

        private async Task RemediationActionStartEventHandler(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken)
        {
            // A token cancelled before entry throws here, before any parsing, so no completed
            // event is published for that start.
            cancellationToken.ThrowIfCancellationRequested();
            RemediationActionResult? remediationActionResult = null;
            // Only this raw metadata string is kept for the completed event; the action-specific
            // data is parsed from it later by each Start method.
            var metadata = remediationActionStartEvent.ActionDetails.ActionMetadata;
            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            OneDriveStorageMessage storageMessage;
            AccountMessage accountMessage;
            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>
                    (remediationActionStartEvent.ObjectMetadata, remediationActionStartEvent.ScanMetadata);
                (storageMessage, accountMessage) = DeserializerDataHelper.DeserializeMessages<OneDriveStorageMessage, AccountMessage>
                    (remediationActionStartEvent.StorageMetadata, remediationActionStartEvent.AccountMetadata);
                // The storage carries the account from here on, and StartMoveObject later reads it
                // back as the destination account.
                storageMessage.WithAccount(accountMessage);
            }
            catch (FailedToCreateMessagesException exception)
            {
                Log.Error(exception, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);
                // A deserialization failure is still reported as an Error completed event, using
                // the event's own token. The method returns before a cancellation source is
                // registered, so there is nothing to remove.
                remediationActionResult = GetErrorResult(exception);
                await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult, metadata, cancellationToken).ConfigureAwait(false);
                return;
            }

            // Registered under the event id, scan id and object id, the same three values the
            // finally block removes. This source's token, not the handler's, is passed to every
            // action.
            var remediationCts = _cancellationEventHandler.RegisterCancellationTokenSource(remediationActionStartEvent.Id, objectMessage.ScanId, objectMessage.Id, cancellationToken);

            var objMessageLogInfo = objectMessage.GetLogInfo();

            try
            {
                switch (remediationActionStartEvent.ActionDetails.ActionType)
                {
                    case RemediationActionType.Tagging:
                        // Lands in the general catch below, so a tagging request is reported as an
                        // Error result.
                        throw new NotImplementedException("Object tagging is not supported by OneDrive storage");
                    
                    // The object stays where it is; the keep is reported as applied.
                    case RemediationActionType.KeepAllowed or RemediationActionType.KeepBlocked or RemediationActionType.KeepDiscovered:
                        remediationActionResult = new RemediationActionResult { RemediationResult = RemediationResult.Success };
                        break;
                    
                    // The action type itself is not passed on: all four sanitized variants run the
                    // same code, and StartSanitization works only from the parsed action metadata.
                    case RemediationActionType.MoveSanitized or RemediationActionType.CopySanitized or RemediationActionType.KeepSanitized or RemediationActionType.DeleteSanitized:
                        remediationActionResult = await StartSanitization(remediationActionStartEvent, storageMessage, accountMessage, objectMessage, scanMessage, remediationCts.Token).ConfigureAwait(false);
                        break;
                    
                    // This case and the two below make the same call; the handling that runs is
                    // chosen by DeepCdrObjectHandlingType in the metadata, not by the action type.
                    case RemediationActionType.CopiedOriginal or RemediationActionType.CopiedOriginalAfterQuarantine:
                        remediationActionResult = await StartDeepCdrHandling(remediationActionStartEvent, storageMessage, accountMessage, objectMessage, scanMessage, remediationCts.Token).ConfigureAwait(false);
                        break;
                    
                    case RemediationActionType.KeptOriginal:
                        remediationActionResult = await StartDeepCdrHandling(remediationActionStartEvent, storageMessage, accountMessage, objectMessage, scanMessage, remediationCts.Token).ConfigureAwait(false);
                        break;
                    
                    case RemediationActionType.KeptOriginalAfterQuarantine:
                        remediationActionResult = await StartDeepCdrHandling(remediationActionStartEvent, storageMessage, accountMessage, objectMessage, scanMessage, remediationCts.Token).ConfigureAwait(false);
                        break;
                    
                    // Move and copy variants share StartMoveObject, and the command it sends does
                    // not include the action type.
                    case RemediationActionType.MoveAllowed or RemediationActionType.CopyAllowed or RemediationActionType.MovedDiscovered or RemediationActionType.CopyDiscovered:
                        remediationActionResult = await StartMoveObject(remediationActionStartEvent, storageMessage, objectMessage, scanMessage,
                            remediationCts.Token).ConfigureAwait(false);
                            break;
                    
                    case RemediationActionType.MoveBlocked or RemediationActionType.CopyBlocked:
                        remediationActionResult = await StartMoveObject(remediationActionStartEvent, storageMessage, objectMessage, scanMessage, remediationCts.Token).ConfigureAwait(false);
                        break;
                    
                    
                    case RemediationActionType.Delete:
                        // Delete is the only action that needs no action-specific metadata.
                        remediationActionResult = await StartDelete(storageMessage, accountMessage, objectMessage, remediationCts.Token).ConfigureAwait(false);
                        break;
                    
                    default:
                        // Unknown action types are caught by the general catch and reported as
                        // Error, like any other failure.
                        throw new ArgumentOutOfRangeException(nameof(remediationActionStartEvent.ActionDetails.ActionType));
                }
            }
            catch (OperationCanceledException exception)
            {
                // Cancellation is logged at Information level but is still reported as an Error
                // result.
                Log.Information(exception, "Remediation cancelled for object " + objMessageLogInfo.Template + ".", objMessageLogInfo.DataObjects);
                remediationActionResult = GetErrorResult(exception);
            }
            catch (FailedToCreateMessagesException exception)
            {
                // Raised by the Start methods when action metadata, source storage or the
                // sanitized object fails to parse.
                Log.Error(exception, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);
                remediationActionResult = GetErrorResult(exception);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Failed to execute remediation for object " + objMessageLogInfo.Template + ".", objMessageLogInfo.DataObjects);
                remediationActionResult = GetErrorResult(exception);
            }
            finally
            {
                if (remediationActionResult != null)
                {
                    // CancellationToken.None lets the completed event go out even after the
                    // remediation or handler token was cancelled;
                    // PublishRemediationActionCompletedEvent would otherwise throw on its first
                    // line.
                    await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult, metadata, CancellationToken.None).ConfigureAwait(false);
                }
                // Runs even if publishing throws, so finished remediations do not stay in the
                // cancellation map.
                _cancellationEventHandler.RemoveCtFromCancellationMap(objectMessage.ScanId, remediationActionStartEvent.Id, objectMessage.Id, false);
            }
        }

        private async Task<RemediationActionResult> StartDelete(StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage, CancellationToken token)
        {
            // The account travels on the request in its own property as well as through the
            // storage message.
            var result = await _mediator.Send(new DeleteObjectCommandRequest(storageMessage, objectMessage) { Account = accountMessage }, token).ConfigureAwait(false);
            return new RemediationActionResult
            {
                RemediationError = result.Exception?.ToRemediationError(),
                RemediationResult = result.RemediationResult
            };
        }

        /// <summary>
        /// Sanitizes the object with the storage and account from the event, or with separate
        /// source ones when the metadata supplies them, and maps the sanitizer's outcome to a
        /// remediation result.
        /// </summary>
        private async Task<RemediationActionResult> StartSanitization(RemediationActionStartEvent remediationActionStartEvent, StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage, ScanMessage scanMessage, CancellationToken token)
        {
            var sanitizationEventData = GetEventData<ObjectSanitizationMetadata>(remediationActionStartEvent);
            var preProcessResult = sanitizationEventData.PreProcessResult;
            // A pre-process result that is present and not Success short-circuits. Its value is
            // cast straight to RemediationResult, so the two enums must share numeric values. A
            // null PreProcessResult goes on like Success.
            if (preProcessResult is { Result: not PreProcessRemediationResult.Success })
            {
                return new RemediationActionResult()
                {
                    RemediationResult = (RemediationResult)preProcessResult.Result,
                    RemediationError = preProcessResult.RemediationError,
                };
            }
            ((OneDriveStorageMessage)storageMessage).UserId = sanitizationEventData.DestinationUserId;
            // The destination user is set before the source is chosen, so when no source storage
            // metadata exists, source and destination are the same object and carry that user.
            var sourceStorage = GetSourceStorage(storageMessage, sanitizationEventData);
            // Falls back to the event's account when SourceAccountMetadata parses to null. Either
            // way the account is attached to the source storage only if it is a OneDrive storage.
            var sourceAccount = JsonParser<AccountMessage>.Deserialize(sanitizationEventData.SourceAccountMetadata) ?? accountMessage;
            (sourceStorage as OneDriveStorageMessage)?.WithAccount(sourceAccount);
            
            // Throws FailedToCreateMessagesException if the sanitized object metadata does not
            // parse; the caller reports that as Error.
            var sanitizedObjectMessage = GetSanitizedObjectMessage(sanitizationEventData);
            var sanitizationResult = await GetSanitizationResult(objectMessage, sanitizedObjectMessage, storageMessage, accountMessage, sourceStorage, sourceAccount, scanMessage, sanitizationEventData, token).ConfigureAwait(false);
            
            return new RemediationActionResult
            {
                RemediationError = sanitizationResult.Exception?.ToRemediationError(),
                RemediationResult = sanitizationResult.RemediationResult
            };
        }

        /// <summary>
        /// The handling (keep, delete, encrypt) comes with the action metadata.
        /// </summary>
        private async Task<RemediationActionResult> StartDeepCdrHandling(RemediationActionStartEvent remediationActionStartEvent, StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage, ScanMessage scanMessage, CancellationToken token)
        {
            var eventData = GetEventData<ObjectCdrConvertedNameEventData>(remediationActionStartEvent);
            
            // The factory picks the handler from the handling type, and the handler runs under the
            // remediation token. Its exception, if any, becomes the remediation error.
            var remediationResult = await _deepCdrObjectHandlingFactory.Create(eventData.DeepCdrObjectHandlingType,
                new DeepCdrHandlingData(objectMessage, storageMessage, scanMessage, eventData.CdrConvertedName) { CurrentAccount = accountMessage })
                .Execute(token).ConfigureAwait(false);
            
            return new RemediationActionResult
            {
                RemediationError = remediationResult.Exception?.ToRemediationError(),
                RemediationResult = remediationResult.RemediationResult
            };
        }

        private async Task<RemediationActionResult> StartMoveObject(RemediationActionStartEvent remediationActionStartEvent, StorageMessage destinationStorage, ObjectMessage objectMessage, ScanMessage scanMessage, CancellationToken token)
        {
            // This first parse is used only to find the source storage. Its protocol type then
            // tells ObjectMoveEventDataHelper how to re-extract the move data from the same raw
            // metadata, and that second result replaces the first.
            var moveObjectEventData = GetEventData<FileMoveCopyMetadata>(remediationActionStartEvent);
            var sourceStorage = GetStorageMessage(moveObjectEventData);
            moveObjectEventData = ObjectMoveEventDataHelper.ExtractObjectMoveEventData(remediationActionStartEvent.ActionDetails.ActionMetadata, sourceStorage.StorageType.ProtocolType);
            // The destination must be a OneDriveStorageMessage. Its attached account, set earlier
            // by WithAccount, becomes DestinationAccount.
            var result = await _mediator.Send(new MoveObjectCommandRequest(sourceStorage, destinationStorage, objectMessage, scanMessage,
                moveObjectEventData.ObjectDownloadInformation,
                GetOneDriveUploadInfo((OneDriveStorageMessage)destinationStorage, moveObjectEventData), moveObjectEventData.OriginalObjectPath)
                { DestinationAccount = ((OneDriveStorageMessage)destinationStorage).Account }, token).ConfigureAwait(false);

            return new RemediationActionResult
            {
                RemediationError = result.Exception?.ToRemediationError(),
                RemediationResult = result.RemediationResult
            };
        }
        
        /// <summary>
        /// Unlike GetSourceStorage, there is no fallback here: move metadata must name a parseable
        /// source storage.
        /// </summary>
        private static StorageMessage GetStorageMessage(FileMoveCopyMetadata objectMoveEventData)
        {
            var storage = JsonParser<StorageMessage>.Deserialize(objectMoveEventData.SourceStorageMetadata);
            if (storage == null)
            {
                throw new FailedToCreateMessagesException();
            }

            return storage;
        }

        private async Task<SanitizationResult> GetSanitizationResult(ObjectMessage objectMessage, ObjectMessage sanitizedObjectMessage, StorageMessage storageMessage, AccountMessage accountMessage, StorageMessage? sourceStorage,
            AccountMessage sourceAccount, ScanMessage scanMessage, ObjectSanitizationMetadata objectSanitizationEventData, CancellationToken token)
        {
            // Pairs the original and sanitized object messages with both storage and account sets,
            // plus the scan instance and scan data id from the metadata.
            return await _sanitizer.Sanitize(new SanitizerData(objectMessage, sanitizedObjectMessage, storageMessage, accountMessage, scanMessage,
                objectSanitizationEventData.ScanInstanceMessage, objectSanitizationEventData.ScanDataId, sourceStorage, sourceAccount), token).ConfigureAwait(false);
        }

        private static ObjectMessage GetSanitizedObjectMessage(ObjectSanitizationMetadata objectSanitizationEventData)
        {
            var objectMessage = JsonParser<ObjectMessage>.Deserialize(objectSanitizationEventData.SanitizedObjectMetadata);
            if (objectMessage == null)
            {
                throw new FailedToCreateMessagesException();
            }

            return objectMessage;
        }

        /// <summary>
        /// Returns the given storage unchanged when SourceStorageMetadata is null. Metadata that is
        /// present but does not parse throws instead of falling back.
        /// </summary>
        private static StorageMessage GetSourceStorage(StorageMessage storageMessage, ObjectSanitizationMetadata objectSanitizationEventData)
        {
            var storage = storageMessage;
            if (objectSanitizationEventData.SourceStorageMetadata != null)
            {
                storage = JsonParser<StorageMessage>.Deserialize(objectSanitizationEventData.SourceStorageMetadata);
                if (storage == null)
                {
                    throw new FailedToCreateMessagesException();
                }
            }

            return storage;
        }

        /// <summary>
        /// All action-specific data is read here. A null parse result throws
        /// FailedToCreateMessagesException, which RemediationActionStartEventHandler reports as
        /// Error.
        /// </summary>
        private static T GetEventData<T>(RemediationActionStartEvent remediationActionStartEvent)
        {
            var eventData = JsonParser<T>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
            if (eventData == null)
            {
                throw new FailedToCreateMessagesException();
            }

            return eventData;
        }

        /// <summary>
        /// Unlike a remediation start, no cancellation source is registered and no completed event
        /// is published; the RPC response alone carries the outcome. Parse failures return Error,
        /// but exceptions from the identity lookup or the rollback command reach the caller.
        /// </summary>
        private async Task<RollbackToOriginalRpcResponse> RollbackActionRpcEventHandler(RollbackToOriginalRpcEvent rollbackToOriginalRpcEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            OneDriveStorageMessage storageMessage;
            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>
                    (rollbackToOriginalRpcEvent.ObjectMetadata, rollbackToOriginalRpcEvent.ScanMetadata);
                storageMessage = DeserializerDataHelper.DeserializeMessage<OneDriveStorageMessage>(rollbackToOriginalRpcEvent.StorageMetadata);
            }
            catch (FailedToCreateMessagesException exception)
            {
                Log.Error(exception, "Failed to execute rollback for {storageProtocolType}.", rollbackToOriginalRpcEvent.StorageProtocolType);
                return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Error };
            }

            var processingType = scanMessage.GetProcessingType();
            
            // Looks up the identity record by path, hash, storage id, processing type and
            // last-modified time over RPC with TenantId set to null. The returned ObjectIdentityId
            // is handed to the rollback command.
            var rollbackResult = await _eventBus.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest,JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(
                new ObjectIdentityQueryData(objectMessage.Path, objectMessage.Hash, storageMessage.Id, processingType, objectMessage.LastModified))), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);
            
            var response = await _mediator.Send(new RollbackToOriginalCommandRequest(objectMessage,storageMessage, 
                RenameObjectHelpers.GetRollbackObjectName(objectMessage.Name, rollbackToOriginalRpcEvent.CdrConvertedName), rollbackResult.ObjectIdentityId, processingType)
                { Account = JsonParser<AccountMessage>.Deserialize(rollbackToOriginalRpcEvent.AccountMetadata ?? "null") }, cancellationToken).ConfigureAwait(false);

            // Any result other than Success is reported to the RPC caller as Error.
            if (response.RemediationResult != RemediationResult.Success)
            {
                return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Error };
            }
            
            return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Success };
        }

        /// <summary>
        /// Each move action reads the user id from its own config branch; any other action throws,
        /// and the caller reports that as an Error result.
        /// </summary>
        /// <summary>
        /// Uploads as the user the move configuration names, else as the destination storage's user.
        /// </summary>
        private static OneDriveUploadInfo GetOneDriveUploadInfo(OneDriveStorageMessage storageMessage, FileMoveCopyMetadata moveObjectEventData)
        {
            // Null and empty both count as unset and fall back to the storage's UserId.
            return new OneDriveUploadInfo(string.IsNullOrEmpty(moveObjectEventData.DestinationUserId) ? storageMessage.UserId : moveObjectEventData.DestinationUserId,
                "microsoft.graph.user", null, null);
        }

        private async Task PublishRemediationActionCompletedEvent(RemediationActionStartEvent remediationActionStartEvent, RemediationActionResult result, string metadata, CancellationToken cancellationToken)
        {
            // Throws before publishing if the token is already cancelled, which is why the finally
            // block in RemediationActionStartEventHandler passes CancellationToken.None.
            cancellationToken.ThrowIfCancellationRequested();
            
            // Identity, retry count, storage, account and action details are copied from the start
            // event, so listeners can match the completion to its request.
            await _eventBus.PublishRemediationActionCompletedEvent(new RemediationActionCompletedEvent
            {
                ObjectId = remediationActionStartEvent.ObjectId, ScanInstanceId = remediationActionStartEvent.ScanInstanceId,
                RetryCount = remediationActionStartEvent.RetryCount, RemediationError = result.RemediationError, Result = result.RemediationResult,
                StorageMetadata = remediationActionStartEvent.StorageMetadata, StorageProtocolType = remediationActionStartEvent.StorageProtocolType,
                AccountMetadata = remediationActionStartEvent.AccountMetadata, ActionDetails = remediationActionStartEvent.ActionDetails,
                RemediationType = remediationActionStartEvent.RemediationType, TenantId = remediationActionStartEvent.TenantId
            }, cancellationToken).ConfigureAwait(false);
        }
        
        private static RemediationActionResult GetErrorResult(Exception exception)
        {
            // Every caught failure, cancellation included, takes this form: result Error, with the
            // exception converted into the remediation error.
            return new RemediationActionResult { RemediationError = exception.ToRemediationError(), RemediationResult = RemediationResult.Error };
        }
    }
}
