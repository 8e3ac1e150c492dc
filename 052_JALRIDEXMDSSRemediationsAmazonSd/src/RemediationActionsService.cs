/*
 * Runs remediation actions on storage reached through the Amazon SDK by subscribing handlers to
 * event-bus events and answering related RPCs. OnStarted must run first because it registers the
 * handlers for scan stops, object-information RPCs, remediation starts, rollback RPCs and folder
 * deletion; folder deletion is handed straight to the object operations service. A remediation
 * start deserializes the object, scan, storage and account metadata and registers a cancellation
 * source for its event, scan and object. It then dispatches on the action type to the sanitizer, a
 * deep CDR handler or a MediatR command, and publishes a completion event carrying the outcome.
 * The cancellation map held by the cancellation event handler is shared state: each remediation
 * removes its own entry, and a scan-stopped event clears all entries for that scan.
 */
using MediatR;
using jalridex.mdss.eventbus.common;
using Serilog;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service
{
    /// <summary>
    /// Keeps no per-call state in fields; each remediation's data lives in locals and in the shared
    /// cancellation map.
    /// </summary>
    internal sealed class RemediationActionsService : IRemediationActionsService
    {
        /// <summary>
        /// Used for every subscription, for publishing completion events and for the object
        /// identity RPC during rollback.
        /// </summary>
        private readonly IEventBusService _eventBus;
	    /// <summary>
	    /// Owns the cancellation sources keyed by event, scan and object. Entries are added per
	    /// remediation and removed in that remediation's finally block, or in bulk when a scan
	    /// stops.
	    /// </summary>
	    private readonly ICancellationEventHandler _cancellationEventHandler;
	    /// <summary>
	    /// Used only by the object-information RPC to build SDK download information.
	    /// </summary>
	    private readonly IObjectInformationBuilder _objectInformationBuilder;
        /// <summary>
        /// Dispatches the move/copy, delete, tagging and rollback command requests to their
        /// handlers.
        /// </summary>
        private readonly IMediator _mediator;
        /// <summary>
        /// Runs the three sanitized-output action types.
        /// </summary>
        private readonly ISanitizer _sanitizer;
        /// <summary>
        /// Chooses a deep CDR handler from the handling type carried in the metadata of the
        /// kept-original actions.
        /// </summary>
        private readonly IDeepCdrObjectHandlingFactory _deepCdrObjectHandlingFactory;
        /// <summary>
        /// Its DeleteFoldersSpecific method is subscribed directly as the folder-deletion handler.
        /// </summary>
        private readonly IObjectOperationsService _objectOperationsService;

        /// <summary>
        /// Fails fast with ArgumentNullException naming any null dependency, so the handlers can
        /// use the fields without null checks.
        /// </summary>
        public RemediationActionsService(IEventBusService eventBus,
	        ICancellationEventHandler cancellationEventHandler,
	        IObjectInformationBuilder objectInformationBuilder,
	        IMediator mediator,
            ISanitizer sanitizer,
            IDeepCdrObjectHandlingFactory deepCdrObjectHandlingFactory,
            IObjectOperationsService objectOperationsService)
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
        /// Subscriptions are awaited one after another in this order, so an exception from one
        /// leaves every later subscription unregistered.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            await _eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken)
                .ConfigureAwait(false);

            await _eventBus.SubscribeToGetObjectInformationRpcEvent(GetObjectInformationRpcEventHandler, cancellationToken)
                .ConfigureAwait(false);

	        await _eventBus.SubscribeToRemediationActionStartEvent(RemediationActionStartEventHandler, cancellationToken)
		        .ConfigureAwait(false);


            await _eventBus.SubscribeToRollbackOnSourceRpcEvent(RollbackActionRpcEventHandler, cancellationToken)
                .ConfigureAwait(false);

            await _eventBus.SubscribeToDeleteFoldersSpecificEvent(_objectOperationsService.DeleteFoldersSpecific, cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// A FailedToCreateMessagesException during the initial deserialization is reported as
        /// Failed at once. After the cancellation source is registered, the catches turn every
        /// exception into a result, and the finally block publishes that result and removes the map
        /// entry.
        /// </summary>
        private async Task RemediationActionStartEventHandler(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken)
        {
            // Checked before any deserialization, so a delivery whose token is already cancelled
            // throws and publishes nothing.
            cancellationToken.ThrowIfCancellationRequested();

            // Each switch branch or catch assigns this, and the finally block publishes it only
            // when it is not null.
            RemediationActionResult? result = null;
            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            AmazonSdkStorageMessage storageMessage;
            AccountMessage accountMessage;
            // Captured up front so the completion event echoes the incoming action metadata,
            // unless the tagging branch replaces it.
            var remediationMetadata = remediationActionStartEvent.ActionDetails.ActionMetadata;
            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(remediationActionStartEvent.ObjectMetadata, remediationActionStartEvent.ScanMetadata);
                (var storage, accountMessage) = DeserializerDataHelper.DeserializeMessages<StorageMessage, AccountMessage>(remediationActionStartEvent.StorageMetadata, remediationActionStartEvent.AccountMetadata);
                // Combines storage and account into the SDK-specific storage message that most
                // branches below pass on as the destination.
                storageMessage = AmazonSdkStorageMessage.From(storage, accountMessage);
	        }
            catch(FailedToCreateMessagesException failedToCreateMessagesException)
            {
                Log.Error(failedToCreateMessagesException, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);

                result = new RemediationActionResult { RemediationError = failedToCreateMessagesException.ToRemediationError(), RemediationResult = RemediationResult.Failed };
                // Uses the handler's own token, unlike the finally block below, which publishes
                // with CancellationToken.None.
                await PublishRemediationActionCompletedEvent(remediationActionStartEvent, result, remediationMetadata, cancellationToken).ConfigureAwait(false);
                // Returning is required here because objectMessage is unassigned, so the finally
                // block below could not remove its entry.
                return;
            }

            // Passes the incoming token along when registering. The token of the returned source,
            // not the incoming one, goes to the sanitizer, deep CDR, move/copy and delete calls.
            var cancellationTokenSource = _cancellationEventHandler.RegisterCancellationTokenSource(remediationActionStartEvent.Id, objectMessage.ScanId, objectMessage.Id, cancellationToken);
            // Built before the try so the catch blocks can log which object failed.
            var logInfo = objectMessage.GetLogInfo();

            try
            {
	            // Each case group either assigns result and breaks or throws into the catch blocks
	            // below.
	            switch (remediationActionStartEvent.ActionDetails.ActionType)
	            {
                    case RemediationActionType.MoveSanitized:
                    case RemediationActionType.CopySanitized:
                    case RemediationActionType.KeepSanitized:
			        {
                        // For sanitized actions the metadata carries the pre-process outcome, the
                        // sanitized object, optional source storage and account, and scan instance
                        // data.
                        var remediationMessage = JsonParser<ObjectSanitizationMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
		                if (remediationMessage == null)
		                {
			                throw new FailedToCreateMessagesException();
		                }

                        var preProcessValidationResult = remediationMessage.PreProcessResult;

                        // Any pre-process outcome other than ContinueRemediation ends the action
                        // without sanitizing. Its value is cast directly to RemediationResult, so
                        // the two enums must keep matching numeric values. A null pre-process
                        // result fails the pattern and sanitization continues.
                        if (preProcessValidationResult is { Result: not PreProcessRemediationResult.ContinueRemediation })
                        {
                            result = new RemediationActionResult
                            {
                                RemediationResult = (RemediationResult)preProcessValidationResult.Result,
                                RemediationError = preProcessValidationResult.RemediationError
                            };
                            break;
                        }

                        // The source defaults to the destination storage and account. Metadata
                        // with SourceStorageMetadata overrides both, and then both must parse or
                        // the action fails.
                        StorageMessage sourceStorageMessage = storageMessage;
                        AccountMessage sourceAccountMessage = accountMessage;
                        if (remediationMessage.SourceStorageMetadata != null)
                        {
                            sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(remediationMessage.SourceStorageMetadata);
                            sourceAccountMessage = JsonParser<AccountMessage>.Deserialize(remediationMessage.SourceAccountMetadata);
                            if (sourceStorageMessage == null || sourceAccountMessage == null)
                            {
                                throw new FailedToCreateMessagesException();
                            }
                        }

                        // The sanitized object comes from the metadata, while the original object
                        // is the event's own object message.
                        var sanitizedObjectMessage = JsonParser<ObjectMessage>.Deserialize(remediationMessage.SanitizedObjectMetadata);
		                if (sanitizedObjectMessage == null)
		                {
			                throw new FailedToCreateMessagesException();
		                }

                        // Passes both the destination pair and the source pair; when no source
                        // metadata was given, they are the same objects.
                        var sanitizationData = new SanitizerData(objectMessage, sanitizedObjectMessage!, storageMessage, accountMessage, scanMessage, remediationMessage.ScanInstanceMessage,
				                remediationMessage.ScanDataId, sourceStorageMessage, sourceAccountMessage);
		                // Runs under the registered source's token rather than the delivery token.
		                var sanitizationResult = await _sanitizer.Sanitize(sanitizationData, cancellationTokenSource.Token).ConfigureAwait(false);

		                // A failure reported in the result's Exception is mapped to the
		                // remediation error and stored next to the sanitizer's own result value.
		                result = new RemediationActionResult
		                {
			                RemediationError = sanitizationResult.Exception.ToRemediationError(),
			                RemediationResult = sanitizationResult.RemediationResult
                        };
		                break;
			        }
		            case RemediationActionType.KeptOriginal:
			        case RemediationActionType.KeptOriginalAfterQuarantine:
			        {
		                // The metadata names the deep CDR handling type and the CDR-converted
		                // object name, and the factory picks the handler from that type.
		                var deepCdrObjectData = JsonParser<ObjectCdrConvertedNameEventData>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
		                if (deepCdrObjectData == null)
		                {
			                throw new FailedToCreateMessagesException();
		                }

                        // The account is attached through the CurrentAccount initializer because
                        // the data constructor takes only object, storage, scan and converted
                        // name.
                        var deepCdrHandlingResult = await _deepCdrObjectHandlingFactory
                                                            .Create(deepCdrObjectData.DeepCdrObjectHandlingType, new DeepCdrHandlingData(objectMessage, storageMessage, scanMessage, deepCdrObjectData.CdrConvertedName) { CurrentAccount = accountMessage })
                                                            .Execute(cancellationTokenSource.Token).ConfigureAwait(false);

                        result = new RemediationActionResult
			        {
				        RemediationError = deepCdrHandlingResult.Exception.ToRemediationError(),
				        RemediationResult = deepCdrHandlingResult.RemediationResult
                    };
			        break;
			        }
                    case RemediationActionType.MoveAllowed:
                    case RemediationActionType.MoveBlocked:
                    case RemediationActionType.CopyAllowed:
                    case RemediationActionType.CopyBlocked:
                    case RemediationActionType.MovedDiscovered:
                    case RemediationActionType.CopyDiscovered:
                    {
                        // This first parse is used only to reach SourceStorageMetadata; the whole
                        // metadata is parsed again below.
                        var deserializedData = JsonParser<FileMoveCopyMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);

                        if (deserializedData == null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        var sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(deserializedData.SourceStorageMetadata);

                        if (sourceStorageMessage == null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        // Reparses the same metadata using the source storage's protocol type and
                        // replaces the first result. The download information and original path
                        // used next come from this second parse.
                        deserializedData = ObjectMoveEventDataHelper.ExtractObjectMoveEventData(remediationActionStartEvent.ActionDetails.ActionMetadata, sourceStorageMessage.StorageType.ProtocolType);

                        // All six move and copy variants share this one request type. The event's
                        // storage and account are the destination, and the source storage comes
                        // from the metadata.
                        var moveObjectMessage = new MoveObjectCommandRequest(sourceStorageMessage, storageMessage, objectMessage, scanMessage, deserializedData.ObjectDownloadInformation, deserializedData.OriginalObjectPath) { DestinationAccount = accountMessage };
                        var moveObjectCommandResponse = await _mediator.Send(moveObjectMessage, cancellationTokenSource.Token).ConfigureAwait(false);

                        result = new RemediationActionResult
                        {
                            RemediationError = moveObjectCommandResponse.Exception.ToRemediationError(),
                            RemediationResult = moveObjectCommandResponse.RemediationResult
                        };
                        break;
                    }
                    case RemediationActionType.Delete:
                    case RemediationActionType.DeleteSanitized:
                    {
                        // Delete and DeleteSanitized both remove the event's object from the
                        // event's storage with the same request.
                        var deleteObjectMessage = new DeleteObjectCommandRequest(storageMessage, objectMessage) { Account = accountMessage };
                        var deleteObjectCommandResponse = await _mediator.Send(deleteObjectMessage, cancellationTokenSource.Token).ConfigureAwait(false);

                        result = new RemediationActionResult
                        {
                            RemediationError = deleteObjectCommandResponse.Exception.ToRemediationError(),
                            RemediationResult = deleteObjectCommandResponse.RemediationResult
                        };
                        break;
                    }
                    case RemediationActionType.KeepAllowed:
                    case RemediationActionType.KeepBlocked:
                    case RemediationActionType.KeepDiscovered:
                        // The object stays where it is; the keep is reported as applied.
                        result = new RemediationActionResult { RemediationResult = RemediationResult.Success };
                        break;
                    case RemediationActionType.Tagging:
                    {
                        // RemediationMetadata should be a json message; we attempt to parse it as such
                        var tagMetadata = JsonParser<FileTaggingMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
                        // Unparseable tagging metadata fails the action through the
                        // FailedToCreateMessagesException catch.
                        if (tagMetadata is null)
                            throw new FailedToCreateMessagesException();

                        // Carries the scan instance result id and timestamp from the metadata,
                        // which are echoed again in the completion metadata below.
                        var tagCommandRequest = new ObjectTaggingCommandRequest(storageMessage, tagMetadata.Timestamp, objectMessage, tagMetadata.ScanInstanceResultI)
                            { Account = accountMessage, TaggingConfig = tagMetadata.TaggingConfigMessage };
                        var tagCommandResponse = await _mediator.Send(tagCommandRequest, cancellationToken).ConfigureAwait(false);

                        result = new RemediationActionResult
                        {
                            RemediationResult = tagCommandResponse.RemediationResult,
                            RemediationError = tagCommandResponse.Exception.ToRemediationError()
                        };
                        // The completion event carries this record in place of the incoming
                        // tagging metadata. It holds the same scan instance result id and
                        // timestamp plus the handler's ShouldNotRetry flag.
                        var completedMetadata = JsonParser<ObjectTaggingCompletedEventData>.Serialize(new ObjectTaggingCompletedEventData(tagMetadata.ScanInstanceResultI, tagMetadata.Timestamp, tagCommandResponse.ShouldNotRetry));
                        if (completedMetadata is null)
                            throw new FailedToCreateMessagesException();
                        remediationMetadata = completedMetadata;
                        break;
                    }
		            // An unlisted action type throws here and the general catch reports it as
		            // Failed.
		            default:
		                throw new ArgumentOutOfRangeException(nameof(remediationActionStartEvent.ActionDetails.ActionType));
	            }

	        }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(operationCanceledException, $"Remediation cancelled for object {logInfo.Template}.", logInfo.DataObjects);

                // If the remediation operation got cancelled we should set the state to canceled
                result = new RemediationActionResult
                {
                    RemediationResult = RemediationResult.Cancelled,
                    RemediationError = operationCanceledException.ToRemediationError()
                };
            }
            catch (FailedToCreateMessagesException failedToCreateMessagesException)
            {
                // Reached when a branch's metadata deserialized to null.
                Log.Error(failedToCreateMessagesException, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);

                result = new RemediationActionResult { RemediationError = failedToCreateMessagesException.ToRemediationError(), RemediationResult = RemediationResult.Failed };
            }
            catch (Exception exception)
            {
                // Any other exception, including an unlisted action type, is reported as Failed
                // with the exception mapped to the remediation error.
                Log.Error(exception, $"Failed to execute remediation for object {logInfo.Template}.", logInfo.DataObjects);

                result = new RemediationActionResult { RemediationError = exception.ToRemediationError(), RemediationResult = RemediationResult.Failed };
            }
            finally
            {
                // Publishes with CancellationToken.None so that a cancelled remediation still
                // reports its Cancelled outcome; the publish method would otherwise throw on the
                // cancelled token.
                if (result != null)
                {
                    await PublishRemediationActionCompletedEvent(remediationActionStartEvent, result, remediationMetadata, CancellationToken.None).ConfigureAwait(false);
                }

                // Removes only this remediation's own entry, passing false, whatever the outcome;
                // the scan-wide removal on scan stop passes true instead.
                _cancellationEventHandler.RemoveCtFromCancellationMap(objectMessage.ScanId, remediationActionStartEvent.Id, objectMessage.Id, false);
            }
        }

        /// <summary>
        /// Copies the tenant, object, scan instance, action id and type, retry count, storage,
        /// account and remediation type from the start event. Only the outcome and the action
        /// metadata come from the caller. Throws before publishing if the token is already
        /// cancelled.
        /// </summary>
        private async Task PublishRemediationActionCompletedEvent(RemediationActionStartEvent remediationActionStartEvent, RemediationActionResult result, string? metadata, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await _eventBus.PublishRemediationActionCompletedEvent(new RemediationActionCompletedEvent
            {
                TenantId = remediationActionStartEvent.TenantId, ObjectId = remediationActionStartEvent.ObjectId, ScanInstanceId = remediationActionStartEvent.ScanInstanceId,
                ActionDetails = new RemediationActionDetails { ActionId = remediationActionStartEvent.ActionDetails.ActionId, ActionType = remediationActionStartEvent.ActionDetails.ActionType, ActionMetadata = metadata },
		        RetryCount = remediationActionStartEvent.RetryCount, RemediationError = result.RemediationError, Result = result.RemediationResult, StorageMetadata = remediationActionStartEvent.StorageMetadata,
		        StorageProtocolType = remediationActionStartEvent.StorageProtocolType, AccountMetadata = remediationActionStartEvent.AccountMetadata, RemediationType = remediationActionStartEvent.RemediationType
            }, cancellationToken)
		        .ConfigureAwait(false);
        }

        /// <summary>
        /// Answers with SDK download information for an object and its path relative to the
        /// storage's folder location. Metadata that fails to parse and any exception both produce a
        /// Failed response instead of throwing.
        /// </summary>
        private async Task<GetObjectInformationResponse> GetObjectInformationRpcEventHandler(GetObjectInformationRpcEvent getObjectInformationRpcEvent, CancellationToken cancellationToken)
        {
	        cancellationToken.ThrowIfCancellationRequested();

	        try
	        {
		        var objectMessage = JsonParser<ObjectMessage>.Deserialize(getObjectInformationRpcEvent.ObjectMetadata);
		        var storageMessage = JsonParser<StorageMessage>.Deserialize(getObjectInformationRpcEvent.StorageMetadata);
		        var accountMessage = JsonParser<AccountMessage>.Deserialize(getObjectInformationRpcEvent.AccountMetadata);
		        if (objectMessage is null || storageMessage is null || accountMessage is null)
		        {
			        GetObjectInformationResponse getObjectInformationResponse = new GetObjectInformationResponse();
			        getObjectInformationResponse.Result = RpcResponse.ResultType.Failed;
			        return await Task.FromResult(getObjectInformationResponse);
		        }

		        GetObjectInformationResponse getObjectInformationResponse2 = new GetObjectInformationResponse();
		        getObjectInformationResponse2.Result = RpcResponse.ResultType.Success;
		        // A null object path is treated as an empty string here and below.
		        getObjectInformationResponse2.DownloadObjectInformation = await _objectInformationBuilder.CreateSdkDownloadObjectInformation(objectMessage.Path ?? string.Empty, storageMessage, accountMessage, cancellationToken);
		        // Builds the SDK storage message again only to reach its folder location, which
		        // the path helper removes from the object path.
		        getObjectInformationResponse2.ObjectNameWithFolderStructure = PathHelper.RemoveSubPath(objectMessage.Path ?? string.Empty, AmazonSdkStorageMessage.From(storageMessage, accountMessage).AmazonSdkStorageSource.FolderLocation);
		        return await Task.FromResult(getObjectInformationResponse2);
	        }
	        catch (Exception e)
	        {
		        Log.Error(e, "Failed to get object download information");

		        GetObjectInformationResponse getObjectInformationResponse = new GetObjectInformationResponse();
		        getObjectInformationResponse.Result = RpcResponse.ResultType.Failed;
		        return getObjectInformationResponse;
	        }
        }

        /// <summary>
        /// Runs synchronously: it clears all of the scan's entries from the shared cancellation map
        /// and returns a completed task.
        /// </summary>
        private Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
        {
	        cancellationToken.ThrowIfCancellationRequested();

	        _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, true);

	        return Task.CompletedTask;
        }

        /// <summary>
        /// Rolls an object back to its original name for an RPC caller. Only a
        /// FailedToCreateMessagesException during deserialization becomes a Failed response;
        /// exceptions from the identity lookup or the rollback command reach the caller.
        /// </summary>
        private async Task<RollbackToOriginalRpcResponse> RollbackActionRpcEventHandler(RollbackToOriginalRpcEvent rollbackToOriginalRpcEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            AmazonSdkStorageMessage storageMessage;
            AccountMessage accountMessage;

            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>( rollbackToOriginalRpcEvent.ObjectMetadata, rollbackToOriginalRpcEvent.ScanMetadata);
                (var storage, accountMessage) = DeserializerDataHelper.DeserializeMessages<StorageMessage, AccountMessage>(rollbackToOriginalRpcEvent.StorageMetadata, rollbackToOriginalRpcEvent.AccountMetadata);
                storageMessage = AmazonSdkStorageMessage.From(storage, accountMessage);
            }
            catch (FailedToCreateMessagesException ex)
            {
                Log.Error(ex, "Failed to execute rollback for {storageProtocolType}.", rollbackToOriginalRpcEvent.StorageProtocolType);

                return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Failed };
            }

            // Looks up the object's identity record over RPC using path, hash, storage id, the
            // scan's processing type and last-modified time. The returned id is passed to the
            // rollback command.
            var getObjectIdentityResponse = await _eventBus.PublishRpc<ObjectIdentityDbEventRpcResponse>(
                new ObjectIdentityDbRpcEvent(
                    ObjectIdentityDbEventType.Get,
                    JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(
                        new ObjectIdentityQueryData(objectMessage.Path, objectMessage.Hash, storageMessage.Id, scanMessage.GetProcessingType(), objectMessage.LastModified)))),
                cancellationToken).ConfigureAwait(false);

            // The rollback target name is derived from the current object name and the
            // CDR-converted name carried by the event.
            var rollbackCommandRequest = new RollbackToOriginalCommandRequest(objectMessage, storageMessage, RenameObjectHelpers.GetRollbackObjectName(objectMessage.Name, rollbackToOriginalRpcEvent.CdrConvertedName),
                getObjectIdentityResponse.ObjectIdentityId, scanMessage.GetProcessingType()) { Account = accountMessage };
            var rollbackCommandResponse = await _mediator.Send(rollbackCommandRequest, cancellationToken).ConfigureAwait(false);

            // Only a Success remediation result maps to an RPC success; Failed, Cancelled and
            // every other value are reported as Failed.
            var rpcResult = rollbackCommandResponse.RemediationResult == RemediationResult.Success
                                ? RpcResponse.ResultType.Success
                                : RpcResponse.ResultType.Failed;

            return new RollbackToOriginalRpcResponse { Result = rpcResult };
        }
    }
}
