/*
 * Connects remediation events from the bus to Google Cloud storage operations and reports each
 * outcome back on the bus. OnStarted subscribes the handlers. A remediation start event is parsed
 * and given a cancellation token source registered under its scan. It is then dispatched by action
 * type to the sanitizer, the deep CDR handling factory or a MediatR move or delete command, and
 * answered with a completion event whenever a result was set. A scan-stopped event cancels the
 * sources registered for its scan through the shared cancellation handler. Two RPC handlers answer
 * synchronously: one returns download information for an object, the other rolls an object back to
 * its original name.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.remediations;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.googlecloud.service
{
    /// <inheritdoc />
    internal sealed class RemediationActionsService : IRemediationActionsService
    {
        /// <summary>
        /// EventBus service instance
        /// </summary>
        private readonly IEventBusService _eventBus;

        /// <summary>
        /// CancellationTokenSource event handler
        /// </summary>
        private readonly ICancellationEventHandler _cancellationEventHandler;

        /// <summary>
        /// Object information builder
        /// </summary>
        private readonly IObjectInformationBuilder _objectInformationBuilder;

        /// <summary>
        /// Mediator instance 
        /// </summary>
        private readonly IMediator _mediator;

        /// <summary>
        /// The sanitizer instance.
        /// </summary>
        private readonly ISanitizer _sanitizer;

        /// <summary>
        /// Deep Cdr object handling factory
        /// </summary>
        private readonly IDeepCdrObjectHandlingFactory _deepCdrObjectHandlingFactory;

        /// <summary>
        /// Storage operations (for the folder deletions)
        /// </summary>
        private readonly IObjectOperationsService _objectOperationsService;
        /// <summary>
        /// Every dependency is checked here, so a missing one fails when the service is built
        /// rather than when the first event arrives.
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
        /// <inheritdoc />
        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            // A token that is already cancelled stops startup before any subscription is made.
            cancellationToken.ThrowIfCancellationRequested();

            // Subscriptions are made one after another in this order, so scan-stopped handling is
            // already in place before remediation start events can be received.
            await _eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken)
                           .ConfigureAwait(continueOnCapturedContext: false);

            await _eventBus.SubscribeToGetObjectInformationRpcEvent(GetObjectInformationRpcEventHandler, cancellationToken)
                           .ConfigureAwait(continueOnCapturedContext: false);

            await _eventBus.SubscribeToRemediationActionStartEvent(RemediationActionStartEventHandler, cancellationToken)
                           .ConfigureAwait(continueOnCapturedContext: false);

            await _eventBus.SubscribeToRollbackOnSourceRpcEvent(RollbackActionRpcEventHandler, cancellationToken)
                           .ConfigureAwait(continueOnCapturedContext: false);

            // Folder deletions go straight to the storage operations service, so this class
            // neither catches their errors nor publishes a completion event for them.
            await _eventBus.SubscribeToDeleteFoldersSpecificEvent(_objectOperationsService.DeleteFoldersSpecific, cancellationToken)
                           .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Runs one remediation action end to end. It parses the object, scan, storage and account
        /// metadata, registers a cancellation source for the scan, runs the action chosen by its
        /// type, turns any exception from the action into a result, and then publishes that result
        /// and unregisters the source. The completion event, not an exception, is how the outcome
        /// of the action reaches the rest of the system.
        /// </summary>
        private async Task RemediationActionStartEventHandler(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken)
        {
            // Throwing here happens before anything is parsed, registered or published, so a
            // cancelled delivery produces no completion event.
            cancellationToken.ThrowIfCancellationRequested();

            RemediationActionResult? result = null;
            // The raw remediation metadata is kept so the completion event echoes exactly what was
            // received.
            string remediationMetadata = remediationActionStartEvent.ActionDetails.ActionMetadata;

            // Declared outside the try so the values parsed there stay in scope afterwards; the
            // catch always returns, so they are definitely assigned past it.
            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            GoogleCloudStorageMessage storageMessage;
            AccountMessage accountMessage;

            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(remediationActionStartEvent.ObjectMetadata,
                                                                                 remediationActionStartEvent.ScanMetadata);
                (storageMessage, accountMessage) = DeserializerDataHelper.DeserializeMessages<GoogleCloudStorageMessage, AccountMessage>(remediationActionStartEvent.StorageMetadata,
                                                                                 remediationActionStartEvent.AccountMetadata);
                storageMessage.WithAccount(accountMessage);
            }
            catch (FailedToCreateMessagesException ex)
            {
                // Until the messages are parsed there is no scan id, so no token source is
                // registered and the failure is published straight away.
                Log.Error(ex, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);

                result = new()
                {
                    RemediationError = ex.ToRemediationError(),
                    RemediationResult = RemediationResult.Error
                };

                // Unlike the publish in the finally block, this one passes the incoming token, so
                // a cancellation arriving at this point makes the publish throw to the caller
                // instead of reporting the failure.
                await PublishRemediationActionCompletedEvent(remediationActionStartEvent, result, remediationMetadata, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
                return;
            }

            // The token source is registered under both the event id and the scan id, so a
            // scan-stopped event can cancel this action; every exit after this point must reach
            // the finally block that removes it again.
            CancellationTokenSource cts = _cancellationEventHandler.RegisterCancellationTokenSource(remediationActionStartEvent.Id, objectMessage.ScanId, objectMessage.Id, cancellationToken);
            // Built once so every catch below logs the object through the same template and
            // values.
            TemplateLog objectInfo = objectMessage.GetLogInfo();

            try
            {
                // The inner try turns each exception from the action into a result. The outer try
                // exists only for its finally, which publishes that result and unregisters the
                // token source on every exit, including the early return in the sanitization case.
                try
                {
                    // Each case either sets result or throws, and a throw is mapped to a Cancelled
                    // or Error result by the catches below.
                    switch (remediationActionStartEvent.ActionDetails.ActionType)
                    {
                        case RemediationActionType.Tagging:
                            // Refused as on the other non-S3 storages, reported as an Error result.
                            throw new NotImplementedException("Object tagging is not supported by Google Cloud storage");
                        // No metadata is parsed and no storage call is made for these three types.
                        case RemediationActionType.KeepAllowed or RemediationActionType.KeepBlocked or RemediationActionType.KeepDiscovered:
                            // The object stays where it is; the keep is reported as applied.
                            result = new() { RemediationResult = RemediationResult.Success };
                            break;
                        case RemediationActionType.MoveSanitized or RemediationActionType.CopySanitized or RemediationActionType.KeepSanitized
                            or RemediationActionType.DeleteSanitized:
                            {
                                // The action metadata must parse as sanitization metadata; a null
                                // from the parser throws, and the FailedToCreateMessagesException
                                // catch reports it as Error.
                                ObjectSanitizationMetadata? sanitizationEventData = JsonParser<ObjectSanitizationMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata)
                                                                                        ?? throw new FailedToCreateMessagesException();

                                // A failed pre-processing step is reported as the outcome as it
                                // stands and the sanitizer is never called; a null pre-process
                                // result counts as success.
                                if (sanitizationEventData.PreProcessResult is not null &&
                                    sanitizationEventData.PreProcessResult.Result != PreProcessRemediationResult.Success)
                                {
                                    // The cast converts by numeric value, so each
                                    // PreProcessRemediationResult member must keep the same number
                                    // as the RemediationResult member it maps to.
                                    result = new()
                                    {
                                        RemediationResult = (RemediationResult)sanitizationEventData.PreProcessResult.Result,
                                        RemediationError = sanitizationEventData.PreProcessResult.RemediationError,
                                    };
                                    // Returning here still runs the finally block, so the
                                    // pre-process result is published and the token source is
                                    // removed.
                                    return;
                                }

                                // The source storage defaults to the event's own storage; only
                                // metadata that is present and parses replaces it, and metadata
                                // that does not parse fails the whole action.
                                StorageMessage sourceStorageMessage = storageMessage;
                                // A null from the account parser falls back to the event's account
                                // instead of failing, unlike the source storage below.
                                AccountMessage sourceAccountMessage = JsonParser<AccountMessage>.Deserialize(sanitizationEventData.SourceAccountMetadata) ?? accountMessage;
                                if (sanitizationEventData.SourceStorageMetadata is not null)
                                {
                                    // Storage metadata that is present but yields null throws, so
                                    // a bad source is never silently replaced by the event's
                                    // storage.
                                    sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(sanitizationEventData.SourceStorageMetadata) ??
                                                      throw new FailedToCreateMessagesException();
                                }

                                // The sanitized object's metadata is required; without it the
                                // action fails as Error.
                                ObjectMessage sanitizedObjectMessage = JsonParser<ObjectMessage>.Deserialize(sanitizationEventData.SanitizedObjectMetadata) ??
                                                                       throw new FailedToCreateMessagesException();
                                // The event's own object, storage and account go in alongside the
                                // sanitized object and the source pair chosen above, which may be
                                // the very same storage and account objects.
                                var sanitizerData = new SanitizerData(objectMessage, 
                                                                      sanitizedObjectMessage,
                                                                      storageMessage,
                                                                      accountMessage,
                                                                      scanMessage,
                                                                      sanitizationEventData.ScanInstanceMessage,
                                                                      sanitizationEventData.ScanDataId,
                                                                      sourceStorageMessage,
                                                                      sourceAccountMessage);
                                // The registered source's token is passed, so a scan-stopped event
                                // for this scan can cancel the sanitization.
                                var sanitizeResult = await _sanitizer.Sanitize(sanitizerData, cts.Token).ConfigureAwait(continueOnCapturedContext: false);

                                // Failures that the sanitizer reports in its result are mapped
                                // here; a null exception leaves the remediation error null.
                                result = new()
                                {
                                    RemediationError = sanitizeResult.Exception?.ToRemediationError(),
                                    RemediationResult = sanitizeResult.RemediationResult
                                };
                                break;
                            }
                        case RemediationActionType.CopiedOriginal or RemediationActionType.CopiedOriginalAfterQuarantine
                            or RemediationActionType.KeptOriginal or RemediationActionType.KeptOriginalAfterQuarantine:
                        {
                                // The metadata must parse as CDR event data carrying the converted
                                // name and the handling type; a null parse fails the action as
                                // Error.
                                var deepCdrEventData = JsonParser<ObjectCdrConvertedNameEventData>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata) ??
                                                       throw new FailedToCreateMessagesException();
                                // CurrentAccount is set through the initializer, since the
                                // constructor takes only the object, storage, scan and converted
                                // name.
                                var deepCdrInputData = new DeepCdrHandlingData(objectMessage, storageMessage, scanMessage, deepCdrEventData.CdrConvertedName) { CurrentAccount = accountMessage };
                                // The handling strategy (keep, delete, encrypt) travels in the action
                                // metadata, so the same action types can behave differently per
                                // storage.
                                DeepCdrObjectHandlingResult deepCdrObjectHandlingResult = await _deepCdrObjectHandlingFactory.Create(deepCdrEventData.DeepCdrObjectHandlingType,
                                                                                                                                   deepCdrInputData)
                                                                                                                              .Execute(cts.Token)
                                                                                                                              .ConfigureAwait(continueOnCapturedContext: false);
                                // As with the sanitizer, the handling result carries its own
                                // exception, which becomes the remediation error; a null exception
                                // gives no error.
                                result = new()
                                {
                                    RemediationError = deepCdrObjectHandlingResult.Exception?.ToRemediationError(),
                                    RemediationResult = deepCdrObjectHandlingResult.RemediationResult
                                };
                                break;
                            }
                        case RemediationActionType.MoveAllowed or RemediationActionType.CopyAllowed or RemediationActionType.MoveBlocked
                            or RemediationActionType.CopyBlocked or RemediationActionType.MovedDiscovered or RemediationActionType.CopyDiscovered:
                        {
                                // Both this parse and the source storage parse below throw on a
                                // null result, failing the action as Error before any move command
                                // is sent.
                                var objectMoveEventData = JsonParser<FileMoveCopyMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata) ??
                                                          throw new FailedToCreateMessagesException();

                                // The source storage is parsed first only to learn its protocol
                                // type, which decides how the move metadata is extracted again
                                // below.
                                var sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(objectMoveEventData.SourceStorageMetadata) ??
                                                            throw new FailedToCreateMessagesException();

                                // This replaces the generically parsed event data with the
                                // protocol-specific one, so the download information and original
                                // path come from this second parse.
                                objectMoveEventData = ObjectMoveEventDataHelper.ExtractObjectMoveEventData(remediationActionStartEvent.ActionDetails.ActionMetadata, sourceStorageMessage.StorageType.ProtocolType);

                                // The move runs as a MediatR command under the registered token,
                                // and its handler, found by the assembly scan set up at startup,
                                // answers with a MoveObjectCommandResponse. The event's storage
                                // and object go in together with the source storage, download
                                // information and original path taken from the move metadata, and
                                // the event's account is set as the destination account.
                                MoveObjectCommandResponse response = await _mediator.Send(new MoveObjectCommandRequest(sourceStorageMessage,
                                                                                                                       storageMessage,
                                                                                                                       objectMessage,
                                                                                                                       scanMessage,
                                                                                                                       objectMoveEventData.ObjectDownloadInformation,
                                                                                                                       objectMoveEventData.OriginalObjectPath)
                                                                                    { DestinationAccount = accountMessage },
                                                                                    cts.Token)
                                                                    .ConfigureAwait(continueOnCapturedContext: false);
                                // The response's exception, if any, becomes the remediation error,
                                // and its result is copied unchanged.
                                result = new()
                                {
                                    RemediationError = response.Exception?.ToRemediationError(),
                                    RemediationResult = response.RemediationResult
                                };
                                break;
                            }
                        case RemediationActionType.Delete:
                            {
                                // The delete is sent for the event's own storage and object, with
                                // the event's account and the registered token.
                                DeleteObjectCommandResponse response = await _mediator.Send(new DeleteObjectCommandRequest(storageMessage,
                                                                                                                            objectMessage) { Account = accountMessage },
                                                                                            cts.Token)
                                                                                        .ConfigureAwait(continueOnCapturedContext: false);

                                result = new()
                                {
                                    RemediationError = response.Exception?.ToRemediationError(),
                                    RemediationResult = response.RemediationResult
                                };
                                break;
                            }
                        default:
                            // An unknown action type is caught below and reported as an error
                            // rather than leaving the message without an outcome.
                            throw new ArgumentOutOfRangeException(nameof(remediationActionStartEvent.ActionDetails.ActionType));
                    }
                }
                catch (OperationCanceledException ex)
                {
                    // Caught ahead of the general catch, so a cancellation from a stopped scan or
                    // from the host is reported as Cancelled and logged at Information level
                    // rather than as an error.
                    Log.Information(ex, $"Remediation cancelled for object {objectInfo.Template}.", objectInfo.DataObjects);
                    result = new()
                    {
                        RemediationResult = RemediationResult.Cancelled,
                        RemediationError = ex.ToRemediationError()
                    };
                }
                catch (FailedToCreateMessagesException ex)
                {
                    // Also receives the parse failures thrown inside the cases above, so bad
                    // action metadata is logged with the action and protocol type rather than with
                    // the object.
                    Log.Error(ex, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);

                    result = new()
                    {
                        RemediationError = ex.ToRemediationError(),
                        RemediationResult = RemediationResult.Error
                    };
                }
                catch (Exception ex)
                {
                    // Everything else, including the tagging refusal and an unknown action type,
                    // ends here as an Error result carrying the exception.
                    Log.Error(ex, $"Failed to execute remediation for object {objectInfo.Template}.", objectInfo.DataObjects);

                    result = new()
                    {
                        RemediationError = ex.ToRemediationError(),
                        RemediationResult = RemediationResult.Error
                    };
                }
            }
            finally
            {
                // Result stays null only when the action is None or an exception escaped every
                // catch, so in those cases no completion event is published.
                if (result is not null)
                {
                    // CancellationToken.None is used so the outcome is still reported after the
                    // action was cancelled; passing the cancelled token would make the publish
                    // throw and the outcome would be lost.
                    await PublishRemediationActionCompletedEvent(remediationActionStartEvent, result, remediationMetadata, CancellationToken.None)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }

                // throwException is false so a missing entry, for example one already cleared by a
                // scan-stopped event, does not replace the published outcome with an exception.
                _cancellationEventHandler.RemoveCtFromCancellationMap(objectMessage.ScanId,
                                                                      remediationActionStartEvent.Id,
                                                                      objectMessage.Id,
                                                                      shouldCancelCts: false);
            }
        }

        /// <summary>
        /// Publishes the action, retry count, storage details and result so the receiver can decide
        /// on retries and rollback.
        /// </summary>
        private async Task PublishRemediationActionCompletedEvent(RemediationActionStartEvent remediationActionStartEvent, RemediationActionResult result, string remediationMetadata, CancellationToken cancellationToken)
        {
            // With the CancellationToken.None passed from the finally block this check never
            // throws; only the publish for a parse failure can be stopped here.
            cancellationToken.ThrowIfCancellationRequested();
            // The completion event echoes the start event's ids, retry count, storage and account
            // metadata, action details, remediation type and tenant unchanged; only the result and
            // the error come from the action.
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
                                                                   },
                                                                   cancellationToken)
                           .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Handles the request for object information in rpc sync
        /// </summary>
        /// <param name="getObjectInformationRpcEvent"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>GetObjectInformationResponse</returns>
        private async Task<GetObjectInformationResponse> GetObjectInformationRpcEventHandler(GetObjectInformationRpcEvent getObjectInformationRpcEvent, CancellationToken cancellationToken)
        {
            // Checked before the try, so a cancelled request throws to the caller instead of being
            // answered with Error.
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Both of these parses must give a value. The account is parsed further down and
                // is passed on whatever the parser returns.
                ObjectMessage? objectInformation = JsonParser<ObjectMessage>.Deserialize(getObjectInformationRpcEvent.ObjectMetadata);
                GoogleCloudStorageMessage? storageMessage = JsonParser<GoogleCloudStorageMessage>.Deserialize(getObjectInformationRpcEvent.StorageMetadata);
                // Missing or unparsable object or storage metadata gives an Error response instead
                // of an exception to the caller.
                if (objectInformation == null || storageMessage == null)
                    return new() { Result = RpcResponse.ResultType.Error };

                // A null object path is replaced by an empty string, both for the signed download
                // link and for the name relative to the source folder location.
                return new()
                {
                    Result = RpcResponse.ResultType.Success,
                    DownloadObjectInformation = await _objectInformationBuilder.CreateSdkDownloadObjectInformation(objectInformation.Path ?? string.Empty, storageMessage,
                                                  JsonParser<AccountMessage>.Deserialize(getObjectInformationRpcEvent.AccountMetadata), cancellationToken).ConfigureAwait(false),
                    ObjectNameWithFolderStructure = PathHelper.RemoveSubPath(objectInformation.Path ?? string.Empty, storageMessage.GoogleCloudSource.FolderLocation)
                };
            }
            catch (Exception ex)
            {
                // This catch also takes a cancellation during URL signing, so every failure after
                // the check above becomes an Error response rather than an exception.
                Log.Error(ex, "Failed to get object download information");
                return new() { Result = RpcResponse.ResultType.Error };
            }
        }

        /// <summary>
        /// Runs synchronously and returns an already completed task. The shared cancellation
        /// handler is what links this stop to the actions started by other handler calls.
        /// </summary>
        private Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Cancels and removes every pending action registered for the stopped scan.
            _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, shouldCancelCts: true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Handles the request for remediation rollback which originated from remediation in rpc sync
        /// </summary>
        /// <param name="rollbackToOriginalRpcEvent"></param>
        /// <param name="cancellationToken"></param>
        /// <returns>RollbackToOriginalRpcResponse</returns>
        private async Task<RollbackToOriginalRpcResponse> RollbackActionRpcEventHandler(RollbackToOriginalRpcEvent rollbackToOriginalRpcEvent, CancellationToken cancellationToken)
        {
            // Only parse failures are turned into an Error response here. After parsing, the
            // object identity RPC, sent at Medium priority with a null tenant, and the rollback
            // command run without a catch, so their exceptions reach the caller. The identity
            // query is built from the object's path, hash and last-modified time, the storage id
            // and the scan's processing type. A null account metadata string is replaced by the
            // JSON literal null before parsing.
            cancellationToken.ThrowIfCancellationRequested();

            ObjectMessage objectMessage;
            ScanMessage scanMessage;
            GoogleCloudStorageMessage storageMessage;

            try
            {
                (objectMessage, scanMessage) = DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(
                                                                                                                  rollbackToOriginalRpcEvent.ObjectMetadata, 
                                                                                                                  rollbackToOriginalRpcEvent.ScanMetadata);
                // Unlike the remediation start path, no account is parsed together with the
                // storage and no cancellation source is registered, so a scan-stopped event cannot
                // cancel a rollback.
                storageMessage = DeserializerDataHelper.DeserializeMessage<GoogleCloudStorageMessage>(rollbackToOriginalRpcEvent.StorageMetadata);
            }
            catch (FailedToCreateMessagesException ex)
            {
                // The Error response carries no error details; the cause appears only in this log
                // entry.
                Log.Error(ex, "Failed to execute rollback for {storageProtocolType}.", rollbackToOriginalRpcEvent.StorageProtocolType);

                return new()
                {
                    Result = RpcResponse.ResultType.Error
                };
            }

            //execute rpc to get ObjectIdentityId
            ObjectIdentityDbEventRpcResponse response = await _eventBus.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                                                                                     JsonParser<GetObjectIdentityDbRequest>.Serialize(new(objectIdentityQueryData: new(objectPath: objectMessage.Path,
                                                                                                                                                                       storageObjectHash: objectMessage.Hash,
                                                                                                                                                                       storageId: storageMessage.Id,
                                                                                                                                                                       processingType: scanMessage.GetProcessingType(),
                                                                                                                                                                       lastModifiedTime: objectMessage.LastModified))),
                                                                                     MessagePriority.Medium) { TenantId = null },
                                                                                     cancellationToken)
                                                           .ConfigureAwait(continueOnCapturedContext: false);

            // The rollback name is derived from the current name and the CDR-converted name, so a
            // converted file maps back to its original name.
            var eventResponse =  await _mediator.Send(new RollbackToOriginalCommandRequest(objectMessage, 
                                                                                     storageMessage, 
                                                                                     objectName: RenameObjectHelpers.GetRollbackObjectName(objectMessage.Name,
                                                                                                                                           rollbackToOriginalRpcEvent.CdrConvertedName), 
                                                                                     response.ObjectIdentityId,
                                                                                     scanMessage.GetProcessingType())
                                                      { Account = JsonParser<AccountMessage>.Deserialize(rollbackToOriginalRpcEvent.AccountMetadata ?? "null") },
                                                      cancellationToken).ConfigureAwait(continueOnCapturedContext: false);


            // Every non-Success result, including Cancelled, is reported to the RPC caller as
            // Error.
            return eventResponse.RemediationResult == RemediationResult.Success 
                       ? new() { Result = RpcResponse.ResultType.Success } 
                       : new() { Result = RpcResponse.ResultType.Error };
        }
    }
}
