/*
 * Handles remediation work for objects in Box storage by reacting to event-bus messages. OnStarted
 * subscribes five handlers: scan stops clear registered cancellation entries, an RPC returns
 * download information for an object, remediation-start events are deserialized and dispatched by
 * action type to sanitization, Deep CDR handling, move/copy or delete, a rollback RPC restores an
 * object's original name, and folder deletion goes straight to the object operations service. Each
 * start event whose metadata parses registers a cancellation source keyed by action, scan and
 * object ids, publishes a completion event carrying the outcome, then removes that source.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.remediations;
using Serilog;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// Implements IRemediationActionsService; all real work happens in the handlers that OnStarted
    /// registers, and the readonly fields are only read after construction.
    /// </summary>
    internal sealed class RemediationActionsService : IRemediationActionsService
    {
        private readonly IEventBusService _eventBus;
        private readonly ICancellationEventHandler _cancellationEventHandler;
        private readonly IObjectInformationBuilder _objectInformationBuilder;
        private readonly IMediator _mediator;
        private readonly ISanitizer _sanitizer;
        private readonly IDeepCdrObjectHandlingFactory _deepCdrObjectHandlingFactory;
        private readonly IObjectOperationsService _objectOperationsService;

        public RemediationActionsService(IEventBusService eventBus, ICancellationEventHandler cancellationEventHandler,
            IObjectInformationBuilder objectInformationBuilder, IMediator mediator, ISanitizer sanitizer,
            IDeepCdrObjectHandlingFactory deepCdrObjectHandlingFactory, IObjectOperationsService objectOperationsService)
        {
            // Each dependency is checked once here so the handlers can use the fields without null
            // checks; a missing one fails construction with that parameter's name.
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _cancellationEventHandler =
                cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
            _objectInformationBuilder = objectInformationBuilder ??
                                        throw new ArgumentNullException(nameof(objectInformationBuilder));
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _sanitizer = sanitizer ?? throw new ArgumentNullException(nameof(sanitizer));
            _deepCdrObjectHandlingFactory =
                deepCdrObjectHandlingFactory ?? throw new ArgumentNullException(nameof(deepCdrObjectHandlingFactory));
            _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
        }

        /// <summary>
        /// Subscriptions are made one at a time in this order, each awaited; if one throws, the
        /// later ones are never made and the exception reaches the caller.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            await _eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken)
                .ConfigureAwait(false);
            await _eventBus
                .SubscribeToGetObjectInformationRpcEvent(GetDownloadObjectInformationRpcEventHandler, cancellationToken)
                .ConfigureAwait(false);
            await _eventBus
                .SubscribeToRemediationActionStartEvent(RemediationActionStartEventHandler, cancellationToken)
                .ConfigureAwait(false);
            await _eventBus
                .SubscribeToRollbackOnSourceRpcEvent(RollbackActionRpcEventHandler, cancellationToken)
                .ConfigureAwait(false);
            // Folder deletion needs no parsing in this class, so the object operations service
            // method is handed to the bus directly as the handler.
            await _eventBus
                .SubscribeToDeleteFoldersSpecificEvent(_objectOperationsService.DeleteFoldersSpecific, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the cancellation handler to remove all entries registered under the stopped scan's
        /// id, with the flag set to true; the per-action cleanup in
        /// RemediationActionStartEventHandler removes a single entry with false.
        /// </summary>
        private Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, true);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Answers a request for how to download an object: object and Box storage metadata must
        /// both parse, then the builder produces the SDK download information and the object's path
        /// is returned as the name with folder structure. Any exception inside the try, including
        /// one from the builder, becomes an Error response instead of propagating; a token already
        /// cancelled on entry throws before the try.
        /// </summary>
        private async Task<GetObjectInformationResponse> GetDownloadObjectInformationRpcEventHandler(
            GetObjectInformationRpcEvent getObjectInformationRpcEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var objectInformation =
                    JsonParser<ObjectMessage>.Deserialize(getObjectInformationRpcEvent.ObjectMetadata);

                var boxStorageMessage =
                    JsonParser<BoxStorageMessage>.Deserialize(getObjectInformationRpcEvent.StorageMetadata);

                // A null from either parse means unusable metadata, so Error is returned without
                // calling the builder.
                if (objectInformation == null || boxStorageMessage == null)
                {
                    return new GetObjectInformationResponse { Result = RpcResponse.ResultType.Error };
                }

                // The account metadata is parsed inline and passed along without a null check,
                // while a null ObjectStorageMetadata is sent as an empty string.
                return new GetObjectInformationResponse
                {
                    Result = RpcResponse.ResultType.Success,
                    DownloadObjectInformation =
                        await _objectInformationBuilder.CreateSdkDownloadObjectInformation(objectInformation.ObjectStorageMetadata ?? string.Empty, boxStorageMessage,
                            JsonParser<AccountMessage>.Deserialize(getObjectInformationRpcEvent.AccountMetadata), cancellationToken),
                    ObjectNameWithFolderStructure = objectInformation.Path
                };
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to get object download information");
                return new GetObjectInformationResponse { Result = RpcResponse.ResultType.Error };
            }
        }

        /// <summary>
        /// Runs one remediation action end to end. A metadata parse failure publishes a Failed
        /// completion at once and returns without registering a token. Otherwise a cancellation
        /// source is registered, the action type picks the operation, every exception becomes a
        /// Failed result, and the finally block publishes the completion and unregisters the
        /// source.
        /// </summary>
        private async Task RemediationActionStartEventHandler(
            RemediationActionStartEvent remediationActionStartEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Nullable so the finally block publishes only when some branch produced a result.
            RemediationActionResult? remediationActionResult = null;
            var metadata = remediationActionStartEvent.ActionDetails.ActionMetadata;

            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            BoxStorageMessage storageMessage;
            AccountMessage accountMessage;
            // A FailedToCreateMessagesException from either pair of parses is caught below and
            // reported as a Failed completion.
            try
            {
                (objectMessage, scanMessage) =
                    DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(
                        remediationActionStartEvent.ObjectMetadata,
                        remediationActionStartEvent.ScanMetadata);
                (storageMessage, accountMessage) =
                    DeserializerDataHelper.DeserializeMessages<BoxStorageMessage, AccountMessage>(
                        remediationActionStartEvent.StorageMetadata,
                        remediationActionStartEvent.AccountMetadata);
                // The parsed account is attached to the storage message here; the move path later
                // reads the destination account back from storageMessage.Account.
                storageMessage.WithAccount(accountMessage);
            }
            catch (FailedToCreateMessagesException e)
            {
                Log.Error(e, "Failed to execute remediation {remediationType} for {storageProtocolType}.",
                    remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);
                remediationActionResult = new RemediationActionResult
                {
                    RemediationError = e.ToRemediationError(),
                    RemediationResult = RemediationResult.Failed
                };

                // This early path publishes with the handler's own token, unlike the finally block
                // below, so a token already cancelled makes the publish throw instead of
                // reporting.
                await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult,
                        metadata, cancellationToken)
                    .ConfigureAwait(false);
                return;
            }

            // Registers a token source for this action under the action, scan and object ids,
            // given the handler's token; every operation below runs on its token, and the same ids
            // remove the entry in the finally block.
            var combinedTokenSource = _cancellationEventHandler.RegisterCancellationTokenSource(
                remediationActionStartEvent.Id,
                objectMessage.ScanId, objectMessage.Id, cancellationToken);

            // Captured before the try so each catch can log the object with the same structured
            // template and values.
            var objMessageLogInfo = objectMessage.GetLogInfo();

            try
            {
                // Dispatch by action type: Tagging and any unlisted type throw, which the general
                // catch reports as Failed, and the three keep types succeed without touching
                // storage. For example CopyBlocked goes to StartMoveObject,
                // KeptOriginalAfterQuarantine to StartDeepCdrHandling and DeleteSanitized to
                // StartSanitization.
                remediationActionResult = remediationActionStartEvent.ActionDetails.ActionType switch
                {
                    RemediationActionType.Tagging => throw new NotImplementedException("Object tagging is not supported by Box storage"),
                    // The object stays where it is; the keep is reported as applied.
                    RemediationActionType.KeepAllowed or RemediationActionType.KeepBlocked or RemediationActionType.KeepDiscovered
                        => new RemediationActionResult { RemediationResult = RemediationResult.Success },
                    RemediationActionType.MoveSanitized or RemediationActionType.CopySanitized or RemediationActionType.KeepSanitized
                        or RemediationActionType.DeleteSanitized => await StartSanitization(remediationActionStartEvent,
                        storageMessage, accountMessage, objectMessage, scanMessage, combinedTokenSource.Token).ConfigureAwait(false),
                    RemediationActionType.CopiedOriginal or RemediationActionType.CopiedOriginalAfterQuarantine
                        or RemediationActionType.KeptOriginal or RemediationActionType.KeptOriginalAfterQuarantine => await StartDeepCdrHandling(
                        remediationActionStartEvent, storageMessage, accountMessage, objectMessage, scanMessage,
                        combinedTokenSource.Token).ConfigureAwait(false),
                    RemediationActionType.MoveAllowed or RemediationActionType.CopyAllowed or RemediationActionType.MoveBlocked
                        or RemediationActionType.CopyBlocked or RemediationActionType.MovedDiscovered
                        or RemediationActionType.CopyDiscovered => await StartMoveObject(remediationActionStartEvent,
                        storageMessage, objectMessage, scanMessage, combinedTokenSource.Token).ConfigureAwait(false),
                    RemediationActionType.Delete => await StartDelete(storageMessage, accountMessage, objectMessage,
                        combinedTokenSource.Token).ConfigureAwait(false),
                    _ => throw new ArgumentOutOfRangeException(nameof(remediationActionStartEvent.ActionDetails.ActionType))
                };
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is logged at Information rather than Error but is still reported as
                // a Failed result.
                Log.Information(e, "Remediation cancelled for object " + objMessageLogInfo.Template + ".",
                    objMessageLogInfo.DataObjects);
                remediationActionResult = GetErrorResult(e);
            }
            catch (FailedToCreateMessagesException e)
            {
                // Parse failures inside the operations, such as missing action metadata, source
                // storage or sanitized object, land here.
                Log.Error(e, "Failed to execute remediation {remediationType} for {storageProtocolType}.",
                    remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);
                remediationActionResult = GetErrorResult(e);
            }
            catch (Exception e)
            {
                // Any other failure, including the NotImplementedException for Tagging and an
                // unknown action type, is logged with the object's details and reported as Failed.
                Log.Error(e, "Failed to execute remediation for object " + objMessageLogInfo.Template + ".",
                    objMessageLogInfo.DataObjects);
                remediationActionResult = GetErrorResult(e);
            }
            finally
            {
                if (remediationActionResult != null)
                {
                    //The original token may already be cancelled, so the completed event is published with a non-cancellable one
                    await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult,
                            metadata, CancellationToken.None)
                        .ConfigureAwait(false);
                }

                // Removes only this action's entry, using the same ids as the registration, with
                // the flag set to false.
                _cancellationEventHandler.RemoveCtFromCancellationMap(objectMessage.ScanId,
                    remediationActionStartEvent.Id, objectMessage.Id,
                    false);
            }
        }

        /// <summary>
        /// A pre-process step that did not succeed short-circuits sanitization and its outcome is
        /// reported as is. Otherwise the source storage and account fall back to the action's own
        /// when the metadata gives none, the sanitized object is parsed, and the sanitizer's
        /// exception and result are mapped onto the action result.
        /// </summary>
        private async Task<RemediationActionResult> StartSanitization(
            RemediationActionStartEvent remediationActionStartEvent, StorageMessage storageMessage, AccountMessage accountMessage,
            ObjectMessage objectMessage, ScanMessage scanMessage, CancellationToken token)
        {
            var objectSanitizationEventData =
                GetEventData<ObjectSanitizationMetadata>(remediationActionStartEvent);

            var preProcessResult = objectSanitizationEventData.PreProcessResult;

            if (preProcessResult != null && preProcessResult.Result != PreProcessRemediationResult.Success)
            {
                // The cast maps by numeric value, so PreProcessRemediationResult and
                // RemediationResult must keep matching values for this to report the right
                // outcome.
                return new RemediationActionResult
                {
                    RemediationResult = (RemediationResult)preProcessResult.Result,
                    RemediationError = preProcessResult.RemediationError
                };
            }

            var sourceStorage = GetSourceStorage(storageMessage, objectSanitizationEventData);
            // When the source account metadata does not parse to an object, the action's own
            // account is used; the account is attached only if the source storage is a
            // BoxStorageMessage.
            var sourceAccount = JsonParser<AccountMessage>.Deserialize(objectSanitizationEventData.SourceAccountMetadata) ?? accountMessage;
            (sourceStorage as BoxStorageMessage)?.WithAccount(sourceAccount);
            // Must come after the source storage lookup only by order of code; it throws
            // FailedToCreateMessagesException if the sanitized object metadata is missing.
            var sanitizedObjectMessage = GetSanitizedObjectMessage(objectSanitizationEventData);

            var result = await GetSanitizationResult(objectMessage, sanitizedObjectMessage, storageMessage, accountMessage,
                sourceStorage, sourceAccount, scanMessage, objectSanitizationEventData, token).ConfigureAwait(false);

            return new RemediationActionResult
            {
                RemediationError = result.Exception?.ToRemediationError(),
                RemediationResult = result.RemediationResult
            };
        }

        /// <summary>
        /// The handling strategy (keep, delete, encrypt) comes with the action metadata.
        /// </summary>
        private async Task<RemediationActionResult> StartDeepCdrHandling(
            RemediationActionStartEvent remediationActionStartEvent,
            StorageMessage storageMessage, AccountMessage accountMessage, ObjectMessage objectMessage, ScanMessage scanMessage,
            CancellationToken token)
        {
            // Missing or unparseable action metadata throws FailedToCreateMessagesException
            // through GetEventData.
            var objectDeepCdrEventData = GetEventData<ObjectCdrConvertedNameEventData>(remediationActionStartEvent);

            // The factory picks the handler from the type named in the metadata; the converted CDR
            // name and the current account travel in the handling data, and the handler's
            // exception and result are mapped as in the other paths.
            var result = await _deepCdrObjectHandlingFactory.Create(objectDeepCdrEventData.DeepCdrObjectHandlingType,
                    new DeepCdrHandlingData(objectMessage, storageMessage, scanMessage,
                        objectDeepCdrEventData.CdrConvertedName) { CurrentAccount = accountMessage }).Execute(token)
                .ConfigureAwait(false);

            return new RemediationActionResult
            {
                RemediationError = result.Exception?.ToRemediationError(),
                RemediationResult = result.RemediationResult
            };
        }

        /// <summary>
        /// Moves or copies an object into this Box storage from the source described in the action
        /// metadata, by sending a MoveObjectCommandRequest through MediatR.
        /// </summary>
        private async Task<RemediationActionResult> StartMoveObject(
            RemediationActionStartEvent remediationActionStartEvent,
            BoxStorageMessage storageMessage, ObjectMessage objectMessage, ScanMessage scanMessage,
            CancellationToken token)
        {
            var objectMoveEventData =
                GetEventData<FileMoveCopyMetadata>(remediationActionStartEvent);

            // The source storage is parsed with BoxStorageMessageConverter; the source account is
            // attached only when the result is a BoxStorageMessage, other storage types are left
            // as they are.
            var sourceStorage = GetStorageMessage(objectMoveEventData);
            (sourceStorage as BoxStorageMessage)?.WithAccount(JsonParser<AccountMessage>.Deserialize(objectMoveEventData.SourceAccountMetadata));

            // The metadata is then re-read through ObjectMoveEventDataHelper with the source's
            // protocol type, and this second result supplies the download information, original
            // path and destination user below.
            objectMoveEventData = ObjectMoveEventDataHelper.ExtractObjectMoveEventData(
                remediationActionStartEvent.ActionDetails.ActionMetadata,
                sourceStorage.StorageType.ProtocolType);

            // The destination is this service's Box storage with the account attached earlier; the
            // upload user comes from GetBoxUploadInfo.
            var response = await _mediator.Send(
                    new MoveObjectCommandRequest(sourceStorage, storageMessage, objectMessage,
                        scanMessage, objectMoveEventData.ObjectDownloadInformation, objectMoveEventData.OriginalObjectPath,
                        GetBoxUploadInfo(storageMessage, objectMoveEventData)) { DestinationAccount = storageMessage.Account },
                    token)
                .ConfigureAwait(false);

            return new RemediationActionResult
            {
                RemediationError = response.Exception?.ToRemediationError(),
                RemediationResult = response.RemediationResult
            };
        }

        /// <summary>
        /// Delete runs against the action's own storage and account; no action metadata is read.
        /// </summary>
        private async Task<RemediationActionResult> StartDelete(StorageMessage storageMessage, AccountMessage accountMessage,
            ObjectMessage objectMessage, CancellationToken token)
        {
            var response = await _mediator
                .Send(
                    new DeleteObjectCommandRequest(storageMessage, objectMessage) { Account = accountMessage },
                    token).ConfigureAwait(false);

            return new RemediationActionResult
            {
                RemediationError = response.Exception?.ToRemediationError(),
                RemediationResult = response.RemediationResult
            };
        }

        /// <summary>
        /// Packs both object messages, both storages and accounts, the scan and the scan instance
        /// data into one SanitizerData and returns the sanitizer's result unchanged.
        /// </summary>
        private async Task<SanitizationResult> GetSanitizationResult(ObjectMessage objectMessage,
            ObjectMessage sanitizedObjectMessage, StorageMessage storageMessage, AccountMessage accountMessage, StorageMessage sourceStorage,
            AccountMessage sourceAccount, ScanMessage scanMessage,
            ObjectSanitizationMetadata objectSanitizationEventData, CancellationToken token)
        {
            return await _sanitizer.Sanitize(
                new SanitizerData(objectMessage, sanitizedObjectMessage, storageMessage, accountMessage, scanMessage,
                    objectSanitizationEventData.ScanInstanceMessage, objectSanitizationEventData.ScanDataId,
                    sourceStorage, sourceAccount),
                token).ConfigureAwait(false);
        }

        /// <summary>
        /// Unlike GetSourceStorage, the source storage is required here: a null parse throws
        /// FailedToCreateMessagesException.
        /// </summary>
        private static StorageMessage GetStorageMessage(FileMoveCopyMetadata objectMoveEventData)
        {
            var storageMessage = JsonParser<StorageMessage>.Deserialize(
                objectMoveEventData.SourceStorageMetadata,
                new Newtonsoft.Json.JsonSerializerSettings { Converters = { new BoxStorageMessageConverter() } });

            if (storageMessage == null) throw new FailedToCreateMessagesException();

            return storageMessage;
        }

        /// <summary>
        /// Returns the action's own storage when the sanitization metadata carries no source
        /// storage; only present but unparseable metadata throws.
        /// </summary>
        private static StorageMessage GetSourceStorage(StorageMessage storageMessage,
            ObjectSanitizationMetadata objectSanitizationEventData)
        {
            var sourceStorage = storageMessage;
            if (objectSanitizationEventData.SourceStorageMetadata != null)
            {
                sourceStorage = JsonParser<StorageMessage>.Deserialize(
                    objectSanitizationEventData.SourceStorageMetadata,
                    new Newtonsoft.Json.JsonSerializerSettings { Converters = { new BoxStorageMessageConverter() } });
                if (sourceStorage == null) throw new FailedToCreateMessagesException();
            }

            return sourceStorage;
        }

        /// <summary>
        /// The sanitized object is mandatory; a null parse throws FailedToCreateMessagesException,
        /// which the dispatcher reports as Failed.
        /// </summary>
        private static ObjectMessage GetSanitizedObjectMessage(
            ObjectSanitizationMetadata objectSanitizationEventData)
        {
            var sanitizedObjectMessage =
                JsonParser<ObjectMessage>.Deserialize(objectSanitizationEventData.SanitizedObjectMetadata);

            if (sanitizedObjectMessage == null) throw new FailedToCreateMessagesException();

            return sanitizedObjectMessage;
        }

        /// <summary>
        /// Shared parser turning the action metadata into the shape each path expects; a null
        /// result becomes FailedToCreateMessagesException so callers never receive null.
        /// </summary>
        private static T GetEventData<T>(RemediationActionStartEvent remediationActionStartEvent)
        {
            var eventData =
                JsonParser<T>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
            if (eventData == null) throw new FailedToCreateMessagesException();

            return eventData;
        }

        /// <summary>
        /// Restores an object to its original name. After the messages parse, it asks over RPC for
        /// the object's identity id by path, hash, storage id, processing type and last-modified
        /// time, then sends a rollback command with a name derived from the current name and the
        /// CDR converted name. Parse failures return Error; exceptions from the two awaited calls
        /// are not caught here.
        /// </summary>
        private async Task<RollbackToOriginalRpcResponse> RollbackActionRpcEventHandler(
            RollbackToOriginalRpcEvent rollbackToOriginalRpcEvent,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            BoxStorageMessage storageMessage;
            try
            {
                (objectMessage, scanMessage) =
                    DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(
                        rollbackToOriginalRpcEvent.ObjectMetadata,
                        rollbackToOriginalRpcEvent.ScanMetadata);
                // Only the Box storage form is parsed; the account is read separately for the
                // command below.
                storageMessage = DeserializerDataHelper.DeserializeMessage<BoxStorageMessage>(rollbackToOriginalRpcEvent.StorageMetadata);
            }
            catch (FailedToCreateMessagesException e)
            {
                Log.Error(e, "Failed to execute rollback for {storageProtocolType}.",
                    rollbackToOriginalRpcEvent.StorageProtocolType);
                return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Error };
            }

            // Sent with Medium priority and TenantId explicitly null; the returned
            // ObjectIdentityId feeds the rollback command.
            var objectIdentityDbEventRpcResponse = await _eventBus.PublishRpc<ObjectIdentityDbEventRpcResponse>(
                new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                    JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(
                        new ObjectIdentityQueryData(objectMessage.Path, objectMessage.Hash,
                            storageMessage.Id,
                            scanMessage.GetProcessingType(),
                            objectMessage.LastModified))), MessagePriority.Medium) { TenantId = null }, cancellationToken)
                .ConfigureAwait(false);

            // A null AccountMetadata is replaced by the JSON text null before parsing, so the
            // parser always receives a string.
            var result = await _mediator.Send(new RollbackToOriginalCommandRequest(
                    objectMessage, storageMessage,
                    RenameObjectHelpers.GetRollbackObjectName(objectMessage.Name,
                        rollbackToOriginalRpcEvent.CdrConvertedName),
                    objectIdentityDbEventRpcResponse.ObjectIdentityId, scanMessage.GetProcessingType())
                    { Account = JsonParser<AccountMessage>.Deserialize(rollbackToOriginalRpcEvent.AccountMetadata ?? "null") }, cancellationToken)
                .ConfigureAwait(false);

            // Any result other than Success is reported to the RPC caller as Error.
            return result.RemediationResult == RemediationResult.Success
                ? new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Success }
                : new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Error };
        }

        /// <summary>
        /// The user the move configuration names, else the destination storage's user.
        /// </summary>
        private static BoxUploadInfo GetBoxUploadInfo(BoxStorageMessage storageMessage,
            FileMoveCopyMetadata objectMoveEventData)
        {
            // An empty DestinationUserId counts as absent, the same as null.
            return new BoxUploadInfo(string.IsNullOrEmpty(objectMoveEventData.DestinationUserId)
                ? storageMessage.BoxStorageSource.UserId
                : objectMoveEventData.DestinationUserId);
        }

        /// <summary>
        /// Copies identifiers, retry count, storage, account and action details from the start
        /// event so consumers can match the completion to it; an already cancelled token throws
        /// before anything is published.
        /// </summary>
        private async Task PublishRemediationActionCompletedEvent(
            RemediationActionStartEvent remediationActionStartEvent, RemediationActionResult result, string metadata,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _eventBus.PublishRemediationActionCompletedEvent(new RemediationActionCompletedEvent
                {
                    ObjectId = remediationActionStartEvent.ObjectId,
                    ScanInstanceId = remediationActionStartEvent.ScanInstanceId,
                    RetryCount = remediationActionStartEvent.RetryCount,
                    RemediationError = result.RemediationError,
                    Result = result.RemediationResult,
                    StorageMetadata = remediationActionStartEvent.StorageMetadata,
                    StorageProtocolType = remediationActionStartEvent.StorageProtocolType,
                    AccountMetadata = remediationActionStartEvent.AccountMetadata,
                    ActionDetails = remediationActionStartEvent.ActionDetails,
                    RemediationType = remediationActionStartEvent.RemediationType,
                    TenantId = remediationActionStartEvent.TenantId
                }, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Every caught exception maps to Failed, with the exception converted into the reported
        /// error.
        /// </summary>
        private static RemediationActionResult GetErrorResult(Exception exception)
        {
            return new RemediationActionResult
            {
                RemediationError = exception.ToRemediationError(),
                RemediationResult = RemediationResult.Failed
            };
        }
    }
}
