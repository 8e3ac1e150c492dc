/*
 * Receives remediation work from the event bus and carries it out on Azure Blob storage. Each
 * start event is deserialized and registered with the shared cancellation handler under its event,
 * scan and object ids. It is then dispatched by action type to a MediatR command, the sanitizer or
 * a Deep CDR handling, and answered with a completed event whose result and metadata come from
 * that step. The handler also answers two RPCs, one giving a download link and one rolling a
 * converted object back.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// Runs the remediation actions 055 sends for Azure Blob storages and reports each outcome; answers the object
    /// information, rollback and delete-folders requests; a stopped scan cancels its running actions.
    /// </summary>
    internal sealed class RemediationActionsService(IEventBusService eventBus, ICancellationEventHandler cancellationEventHandler,
        IObjectInformationBuilder objectInformationBuilder, IMediator mediator, ISanitizer sanitizer, IDeepCdrObjectHandlingFactory deepCdrObjectHandlingFactory,
        IObjectOperationsService objectOperationsService) : IRemediationActionsService
    {
        /// <summary>
        /// Scan-stopped is subscribed before the start events, so it is in place by the time any
        /// action can be registered.
        /// </summary>
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);
            await eventBus.SubscribeToGetObjectInformationRpcEvent(GetObjectInformationRpcEventHandler, cancellationToken).ConfigureAwait(false);
            await eventBus.SubscribeToRemediationActionStartEvent(RemediationActionStartEventHandler, cancellationToken).ConfigureAwait(false);
            await eventBus.SubscribeToRollbackOnSourceRpcEvent(RollbackActionRpcEventHandler, cancellationToken).ConfigureAwait(false);
            // Delete-folder requests go straight to the operations service, with no handling of
            // their own here.
            await eventBus.SubscribeToDeleteFoldersSpecificEvent(objectOperationsService.DeleteFoldersSpecific, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Handles one remediation request: every request gets one completed event, and the object's cancellation entry is
        /// removed afterwards.
        /// </summary>
        private async Task RemediationActionStartEventHandler(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            RemediationActionResult? result = null;
            // Echoed in the completed event; tagging alone replaces it by its outcome's metadata.
            string remediationMetadata = remediationActionStartEvent.ActionDetails.ActionMetadata;

            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            AzureBlobStorageMessage storageMessage;
            AccountMessage accountMessage;

            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(remediationActionStartEvent.ObjectMetadata,
                    remediationActionStartEvent.ScanMetadata);
                (storageMessage, accountMessage) = DeserializerDataHelper.DeserializeMessages<AzureBlobStorageMessage, AccountMessage>(remediationActionStartEvent.StorageMetadata,
                    remediationActionStartEvent.AccountMetadata);
                // Attaches the account to the storage message before the message is used anywhere
                // else.
                storageMessage.WithAccount(accountMessage);
            }
            catch (FailedToCreateMessagesException ex)
            {
                // No scan id yet, so no token source is registered and the failure is published straight away.
                Log.Error(ex, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType,
                    remediationActionStartEvent.StorageProtocolType);
                await PublishRemediationActionCompletedEvent(remediationActionStartEvent, new() { RemediationError = ex.ToRemediationError(), RemediationResult = RemediationResult.Error },
                    remediationMetadata, cancellationToken).ConfigureAwait(false);
                return;
            }

            // Registered under the event and the scan, so a scan-stopped event can cancel this action.
            CancellationTokenSource cts = cancellationEventHandler.RegisterCancellationTokenSource(remediationActionStartEvent.Id, objectMessage.ScanId, objectMessage.Id, cancellationToken);
            TemplateLog objectInfo = objectMessage.GetLogInfo();

            try
            {
                try
                {
                    // Every branch either sets result or throws into the catches below, which set
                    // it too.
                    switch (remediationActionStartEvent.ActionDetails.ActionType)
                    {
                        case RemediationActionType.KeepAllowed or RemediationActionType.KeepBlocked or RemediationActionType.KeepDiscovered:
                            // The object stays where it is; the keep is reported as applied.
                            result = new() { RemediationResult = RemediationResult.Success };
                            break;
                        case RemediationActionType.Tagging:
                        {
                            // A null deserialization throws FailedToCreateMessagesException, which
                            // the general catch turns into an Error result.
                            var tagMetadata = JsonParser<FileTaggingMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata) ??
                                              throw new FailedToCreateMessagesException();
                            // The tagging command runs under the action's registered token, so
                            // stopping the scan cancels it.
                            var response = await mediator.Send(new ObjectTaggingCommandRequest(storageMessage, tagMetadata.Timestamp, objectMessage, tagMetadata.ScanInstanceResultI)
                                { Account = accountMessage, TaggingConfig = tagMetadata.TaggingConfigMessage }, cts.Token).ConfigureAwait(false);
                            result = new() { RemediationResult = response.RemediationResult, RemediationError = response.Exception?.ToRemediationError() };
                            // If serializing gives null, the action ends as Error and the original
                            // metadata stays in place, because the assignment never happens.
                            remediationMetadata = JsonParser<ObjectTaggingCompletedEventData>.Serialize(
                                new ObjectTaggingCompletedEventData(tagMetadata.ScanInstanceResultI, tagMetadata.Timestamp, response.ShouldNotRetry)) ?? throw new FailedToCreateMessagesException();
                            break;
                        }
                        case RemediationActionType.MoveSanitized or RemediationActionType.CopySanitized or RemediationActionType.KeepSanitized
                            or RemediationActionType.DeleteSanitized:
                        {
                            var sanitizationEventData = JsonParser<ObjectSanitizationMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata) ??
                                                        throw new FailedToCreateMessagesException();

                            // A failed pre-processing step is reported as it stands and the sanitizer is never called.
                            if (sanitizationEventData.PreProcessResult is not null &&
                                sanitizationEventData.PreProcessResult.Result != PreProcessRemediationResult.Success)
                            {
                                // The cast is numeric: the pre-process result's underlying value
                                // is reported as the RemediationResult with the same value.
                                result = new()
                                {
                                    RemediationResult = (RemediationResult)sanitizationEventData.PreProcessResult.Result,
                                    RemediationError = sanitizationEventData.PreProcessResult.RemediationError,
                                };
                                // return leaves the handler, but the finally still publishes this
                                // result and removes the cancellation entry.
                                return;
                            }

                            // The source storage defaults to the event's own storage.
                            StorageMessage sourceStorageMessage = storageMessage;
                            // When the source account metadata deserializes to null, the event's
                            // account is used instead.
                            AccountMessage sourceAccountMessage = JsonParser<AccountMessage>.Deserialize(sanitizationEventData.SourceAccountMetadata) ?? accountMessage;
                            if (sanitizationEventData.SourceStorageMetadata is not null)
                            {
                                // Metadata that is present but deserializes to null fails the
                                // action instead of falling back.
                                sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(sanitizationEventData.SourceStorageMetadata) ?? throw new FailedToCreateMessagesException();
                            }

                            ObjectMessage sanitizedObjectMessage = JsonParser<ObjectMessage>.Deserialize(sanitizationEventData.SanitizedObjectMetadata) ??
                                                                   throw new FailedToCreateMessagesException();
                            // The sanitizer gets the scanned object and its sanitized counterpart,
                            // the event's storage and account as the destination, and the source
                            // storage and account chosen above.
                            var sanitizeResult = await sanitizer.Sanitize(new SanitizerData(objectMessage, sanitizedObjectMessage, storageMessage, accountMessage, scanMessage,
                                sanitizationEventData.ScanInstanceMessage, sanitizationEventData.ScanDataId, sourceStorageMessage, sourceAccountMessage), cts.Token).ConfigureAwait(false);
                            result = new() { RemediationError = sanitizeResult.Exception?.ToRemediationError(), RemediationResult = sanitizeResult.RemediationResult };
                            break;
                        }
                        case RemediationActionType.CopiedOriginal or RemediationActionType.CopiedOriginalAfterQuarantine
                            or RemediationActionType.KeptOriginal or RemediationActionType.KeptOriginalAfterQuarantine:
                        {
                            var deepCdrEventData = JsonParser<ObjectCdrConvertedNameEventData>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata) ??
                                                   throw new FailedToCreateMessagesException();
                            // The handling (keep, delete, encrypt) travels in the action metadata.
                            var deepCdrResult = await deepCdrObjectHandlingFactory.Create(deepCdrEventData.DeepCdrObjectHandlingType,
                                    new DeepCdrHandlingData(objectMessage, storageMessage, scanMessage, deepCdrEventData.CdrConvertedName) { CurrentAccount = accountMessage })
                                .Execute(cts.Token).ConfigureAwait(false);
                            result = new() { RemediationError = deepCdrResult.Exception?.ToRemediationError(), RemediationResult = deepCdrResult.RemediationResult };
                            break;
                        }
                        case RemediationActionType.MoveAllowed or RemediationActionType.CopyAllowed or RemediationActionType.MoveBlocked
                            or RemediationActionType.CopyBlocked or RemediationActionType.MovedDiscovered or RemediationActionType.CopyDiscovered:
                        {
                            // This first, generic read is needed only to obtain the source
                            // storage. objectMoveEventData is then replaced by the
                            // protocol-specific read of the same JSON below.
                            var objectMoveEventData = JsonParser<FileMoveCopyMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata) ??
                                                      throw new FailedToCreateMessagesException();
                            // The source storage's protocol decides how the download information is read.
                            var sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(objectMoveEventData.SourceStorageMetadata) ?? throw new FailedToCreateMessagesException();
                            objectMoveEventData = ObjectMoveEventDataHelper.ExtractObjectMoveEventData(remediationActionStartEvent.ActionDetails.ActionMetadata,
                                sourceStorageMessage.StorageType.ProtocolType);

                            // The event's storage and account are the destination; the source
                            // storage, download information and original path come from the
                            // metadata.
                            var response = await mediator.Send(new MoveObjectCommandRequest(sourceStorageMessage, storageMessage, objectMessage, scanMessage,
                                    objectMoveEventData.ObjectDownloadInformation, objectMoveEventData.OriginalObjectPath) { DestinationAccount = accountMessage }, cts.Token)
                                .ConfigureAwait(false);
                            result = new() { RemediationError = response.Exception?.ToRemediationError(), RemediationResult = response.RemediationResult };
                            break;
                        }
                        case RemediationActionType.Delete:
                        {
                            // Deletes the object from the event's own storage.
                            var response = await mediator.Send(new DeleteObjectCommandRequest(storageMessage, objectMessage) { Account = accountMessage }, cts.Token)
                                .ConfigureAwait(false);
                            result = new() { RemediationError = response.Exception?.ToRemediationError(), RemediationResult = response.RemediationResult };
                            break;
                        }
                        default:
                            // An unknown action type lands in the general catch below and is
                            // reported as Error.
                            throw new ArgumentOutOfRangeException(nameof(remediationActionStartEvent.ActionDetails.ActionType));
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Reached when the registered source is cancelled, as ScanStoppedEventHandler
                    // does for every action of the scan; the action is then reported as Cancelled
                    // rather than Error.
                    Log.Information(ex, $"Remediation cancelled for object {objectInfo.Template}.", objectInfo.DataObjects);
                    result = new() { RemediationResult = RemediationResult.Cancelled, RemediationError = ex.ToRemediationError() };
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"Failed to execute remediation for object {objectInfo.Template}.", objectInfo.DataObjects);
                    result = new() { RemediationError = ex.ToRemediationError(), RemediationResult = RemediationResult.Error };
                }
            }
            finally
            {
                // CancellationToken.None, so the outcome of a cancelled action is still reported.
                if (result is not null)
                {
                    await PublishRemediationActionCompletedEvent(remediationActionStartEvent, result, remediationMetadata, CancellationToken.None).ConfigureAwait(false);
                }

                // shouldCancelCts is false because the action has already finished, so the entry
                // is only dropped from the map.
                cancellationEventHandler.RemoveCtFromCancellationMap(objectMessage.ScanId, remediationActionStartEvent.Id, objectMessage.Id, shouldCancelCts: false);
            }
        }

        /// <summary>
        /// Echoes the start event's identifiers, storage, account and retry count, so the receiver
        /// can match the outcome to its request. Only the result, the error and the action metadata
        /// are new.
        /// </summary>
        private Task PublishRemediationActionCompletedEvent(RemediationActionStartEvent remediationActionStartEvent, RemediationActionResult result, string remediationMetadata,
            CancellationToken cancellationToken)
        {
            // With CancellationToken.None, as passed from the finally, this check never throws.
            cancellationToken.ThrowIfCancellationRequested();
            return eventBus.PublishRemediationActionCompletedEvent(new RemediationActionCompletedEvent
            {
                ObjectId = remediationActionStartEvent.ObjectId,
                ScanInstanceId = remediationActionStartEvent.ScanInstanceId,
                RetryCount = remediationActionStartEvent.RetryCount,
                RemediationError = result.RemediationError,
                Result = result.RemediationResult,
                StorageMetadata = remediationActionStartEvent.StorageMetadata,
                StorageProtocolType = remediationActionStartEvent.StorageProtocolType,
                AccountMetadata = remediationActionStartEvent.AccountMetadata,
                ActionDetails = new RemediationActionDetails
                {
                    ActionId = remediationActionStartEvent.ActionDetails.ActionId,
                    ActionType = remediationActionStartEvent.ActionDetails.ActionType,
                    ActionMetadata = remediationMetadata
                },
                RemediationType = remediationActionStartEvent.RemediationType,
                TenantId = remediationActionStartEvent.TenantId
            }, cancellationToken);
        }

        /// <summary>
        /// A download link to the object, for 055's moves and copies out of this storage.
        /// </summary>
        private async Task<GetObjectInformationResponse> GetObjectInformationRpcEventHandler(GetObjectInformationRpcEvent getObjectInformationRpcEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A payload that deserializes to null is answered with Error rather than an
                // exception. The account is passed on without such a check.
                var objectInformation = JsonParser<ObjectMessage>.Deserialize(getObjectInformationRpcEvent.ObjectMetadata);
                var storageMessage = JsonParser<AzureBlobStorageMessage>.Deserialize(getObjectInformationRpcEvent.StorageMetadata);
                if (objectInformation == null || storageMessage == null)
                    return new() { Result = RpcResponse.ResultType.Error };

                // A missing path is treated as an empty string, both for the link and for the
                // returned blob name.
                return new()
                {
                    Result = RpcResponse.ResultType.Success,
                    DownloadObjectInformation = await objectInformationBuilder.CreateSdkDownloadObjectInformation(objectInformation.Path ?? string.Empty, storageMessage,
                        JsonParser<AccountMessage>.Deserialize(getObjectInformationRpcEvent.AccountMetadata), cancellationToken).ConfigureAwait(false),
                    ObjectNameWithFolderStructure = storageMessage.BlobName(objectInformation.Path ?? string.Empty)
                };
            }
            catch (Exception ex)
            {
                // Any failure, including one while building the link, is logged and answered as
                // Error, so the caller always gets a response.
                Log.Error(ex, "Failed to get object download information");
                return new() { Result = RpcResponse.ResultType.Error };
            }
        }

        private Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Cancels and removes every source registered for the scan; actions still running see
            // OperationCanceledException and report Cancelled.
            cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, shouldCancelCts: true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Puts the original back in place of its converted copy; every non-Success result is answered as Error.
        /// </summary>
        private async Task<RollbackToOriginalRpcResponse> RollbackActionRpcEventHandler(RollbackToOriginalRpcEvent rollbackToOriginalRpcEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            AzureBlobStorageMessage storageMessage;
            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(rollbackToOriginalRpcEvent.ObjectMetadata,
                    rollbackToOriginalRpcEvent.ScanMetadata);
                // The account is not part of this step; it is read later, when the command is
                // sent.
                storageMessage = DeserializerDataHelper.DeserializeMessage<AzureBlobStorageMessage>(rollbackToOriginalRpcEvent.StorageMetadata);
            }
            catch (FailedToCreateMessagesException ex)
            {
                Log.Error(ex, "Failed to execute rollback for {storageProtocolType}.", rollbackToOriginalRpcEvent.StorageProtocolType);
                // Unreadable payloads are answered with Error.
                return new() { Result = RpcResponse.ResultType.Error };
            }

            // The object's identity id is fetched by RPC over the bus, keyed by path, hash,
            // storage id, processing type and last-modified time, and is then passed to the
            // rollback command.
            var identity = await eventBus.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                JsonParser<GetObjectIdentityDbRequest>.Serialize(new(objectIdentityQueryData: new(objectPath: objectMessage.Path, storageObjectHash: objectMessage.Hash,
                    storageId: storageMessage.Id, processingType: scanMessage.GetProcessingType(), lastModifiedTime: objectMessage.LastModified))),
                MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);

            // RenameObjectHelpers derives the rollback name from the object's current name and the
            // CDR-converted name.
            var response = await mediator.Send(new RollbackToOriginalCommandRequest(objectMessage, storageMessage,
                    objectName: RenameObjectHelpers.GetRollbackObjectName(objectMessage.Name, rollbackToOriginalRpcEvent.CdrConvertedName),
                    identity.ObjectIdentityId, scanMessage.GetProcessingType())
                { Account = JsonParser<AccountMessage>.Deserialize(rollbackToOriginalRpcEvent.AccountMetadata ?? "null") }, cancellationToken).ConfigureAwait(false);

            return response.RemediationResult == RemediationResult.Success
                ? new() { Result = RpcResponse.ResultType.Success }
                : new() { Result = RpcResponse.ResultType.Error };
        }
    }
}
