/*
 * Connects SMB remediation work to the event bus. OnStarted subscribes the handlers. Each
 * remediation start event is deserialized and sent, by action type, to the sanitizer, the deep CDR
 * handler factory or a mediator move, copy or delete command. Every start event that gets past its
 * first cancellation check is answered with one completion event carrying the outcome. While an
 * action runs, its cancellation source is registered with the cancellation handler and removed
 * when the action ends; a scan-stopped event drops all sources for that scan at once. Two RPC
 * handlers answer object download-information requests and roll a converted object back to its
 * original name.
 */
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using MediatR;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// Holds no state of its own besides the injected collaborators; per-action state lives in locals
/// and in the cancellation handler's map.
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

    /// <summary>
    /// Every dependency is required: a null argument throws ArgumentNullException naming that
    /// parameter, so a missing registration fails when the service is built rather than on the
    /// first event.
    /// </summary>
    public RemediationActionsService(IEventBusService eventBus, ICancellationEventHandler cancellationEventHandler,
        IObjectInformationBuilder objectInformationBuilder, IMediator mediator, ISanitizer sanitizer,
        IDeepCdrObjectHandlingFactory deepCdrObjectHandlingFactory, IObjectOperationsService objectOperationsService)
    {
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _cancellationEventHandler = cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
        _objectInformationBuilder = objectInformationBuilder ??
                                    throw new ArgumentNullException(nameof(objectInformationBuilder));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _sanitizer = sanitizer ?? throw new ArgumentNullException(nameof(sanitizer));
        _deepCdrObjectHandlingFactory = deepCdrObjectHandlingFactory ??
                                        throw new ArgumentNullException(nameof(deepCdrObjectHandlingFactory));
        _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
    }
        
    /// <summary>
    /// Must run before any event reaches this class, since the handlers are only reachable through
    /// these subscriptions. The subscriptions are awaited one after another, so if one throws, the
    /// later ones are never made. Folder deletion events go straight to the object operations
    /// service and never pass through this class.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        await _eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBus.SubscribeToGetObjectInformationRpcEvent(GetObjectInformationRpcEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBus.SubscribeToRemediationActionStartEvent(RemediationActionStartEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBus.SubscribeToRollbackOnSourceRpcEvent(RollbackActionRpcEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBus.SubscribeToDeleteFoldersSpecificEvent(_objectOperationsService.DeleteFoldersSpecific, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Turns one start event into exactly one completion event. The result variable is filled by
    /// the branch or by a catch, and the outer finally publishes it and releases the cancellation
    /// source registered for this object.
    /// </summary>
    private async Task RemediationActionStartEventHandler(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken)
    {
        // A token that is already cancelled throws here, before any completion event is published
        // for this start event.
        cancellationToken.ThrowIfCancellationRequested();

        // Stays null until a branch or catch sets it; the finally publishes only when it is set.
        RemediationActionResult? remediationActionResult = null;

        // The original action metadata is echoed back in the completion event whatever the
        // outcome.
        var remediationMetadata = remediationActionStartEvent.ActionDetails.ActionMetadata;

        ObjectMessage objectMessage;
        ScanMessage scanMessage;
        SmbStorageMessage storageMessage;
        AccountMessage accountMessage;

        // Deserialization happens before a cancellation source exists, so this failure path
        // publishes and returns without touching the cancellation map.
        try
        {
            (objectMessage, scanMessage) =
                DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(
                    remediationActionStartEvent.ObjectMetadata, remediationActionStartEvent.ScanMetadata);
            (var storage, accountMessage) = DeserializerDataHelper.DeserializeMessages<StorageMessage, AccountMessage>(
                remediationActionStartEvent.StorageMetadata, remediationActionStartEvent.AccountMetadata);
            storageMessage = SmbStorageMessage.From(storage, accountMessage);
        }
        catch (FailedToCreateMessagesException failedObjectException)
        {
            Log.Error(failedObjectException, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);
            
            remediationActionResult = new RemediationActionResult
            {
                RemediationError = failedObjectException.ToRemediationError(),
                RemediationResult = RemediationResult.Fail
            };

            // Uses the incoming token, so an already cancelled handler token makes this publish
            // throw instead of reporting the failure.
            await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult, remediationMetadata, cancellationToken).ConfigureAwait(false);
            
            return;
        }

        // Registered under the event id, scan id and object id. Every branch below works on this
        // source's token, so a cancellation recorded for this entry can stop the action part way.
        // The finally removes the entry using the same three keys.
        var cancellationTokenSource = _cancellationEventHandler.RegisterCancellationTokenSource(
            remediationActionStartEvent.Id, objectMessage.ScanId, objectMessage.Id, cancellationToken);
        var logInfo = objectMessage.GetLogInfo();

        try
        {
            try
            {
                // Each case either sets the result or throws; the catches below turn anything
                // thrown into a Cancelled or Fail result.
                switch (remediationActionStartEvent.ActionDetails.ActionType)
                {
                    case RemediationActionType.Tagging:
                        // Caught by the general catch below and reported as Fail, like any other
                        // unsupported request.
                        throw new NotImplementedException("Object tagging is not supported by Smb storage");

                    case RemediationActionType.KeepAllowed:
                    case RemediationActionType.KeepBlocked:
                    case RemediationActionType.KeepDiscovered:
                        // The object stays where it is; the keep is reported as applied.
                        remediationActionResult = new RemediationActionResult { RemediationResult = RemediationResult.Success };
                        break;

                    case RemediationActionType.MoveSanitized:
                    case RemediationActionType.CopySanitized:
                    case RemediationActionType.KeepSanitized:
                    {
                        // The action metadata is read as a different type in each case group; here
                        // it must be sanitization metadata.
                        var sanitizationEventData =
                            JsonParser<ObjectSanitizationMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
                        if (sanitizationEventData is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        var preProcessResult = sanitizationEventData.PreProcessResult;
                        // A missing pre-process result lets sanitization go ahead. A non-success
                        // result is reported as is: its numeric value is cast to
                        // RemediationResult, and the return still passes through the finally, so
                        // the completion event is published.
                        if (preProcessResult is not null && preProcessResult.Result != PreProcessRemediationResult.Success)
                        {
                            remediationActionResult = new RemediationActionResult
                            {
                                RemediationResult = (RemediationResult)preProcessResult.Result,
                                RemediationError = preProcessResult.RemediationError
                            };
                            return;
                        }

                        // By default the source is the event's own storage and account, used
                        // through the StorageMessage type.
                        StorageMessage sourceStorageMessage = storageMessage;
                        AccountMessage sourceAccountMessage = accountMessage;
                        if (sanitizationEventData.SourceStorageMetadata != null)
                        {
                            // When source storage metadata is present, the source account is read
                            // from its own field and both must parse, otherwise the action fails
                            // as malformed.
                            sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(sanitizationEventData.SourceStorageMetadata);
                            sourceAccountMessage = JsonParser<AccountMessage>.Deserialize(sanitizationEventData.SourceAccountMetadata);
                            if (sourceStorageMessage is null || sourceAccountMessage is null)
                            {
                                throw new FailedToCreateMessagesException();
                            }
                        }

                        var sanitizedObjectMessage =
                            JsonParser<ObjectMessage>.Deserialize(sanitizationEventData.SanitizedObjectMetadata);
                        if (sanitizedObjectMessage is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        // The sanitizer gets both the original and the sanitized object, the
                        // destination and source storage and accounts, and the scan details from
                        // the metadata.
                        var sanitizationResult = await _sanitizer.Sanitize(new SanitizerData(objectMessage, sanitizedObjectMessage,
                                storageMessage, accountMessage, scanMessage, sanitizationEventData.ScanInstanceMessage,
                                sanitizationEventData.ScanDataId, sourceStorageMessage, sourceAccountMessage),
                            cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = sanitizationResult.Exception.ToRemediationError(),
                            RemediationResult = sanitizationResult.RemediationResult
                        };
                        break;
                    }

                    case RemediationActionType.KeptOriginal:
                    case RemediationActionType.KeptOriginalAfterQuarantine:
                    {
                        var deepCdrEventData =
                            JsonParser<ObjectCdrConvertedNameEventData>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
                        if (deepCdrEventData is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        // The factory picks a handler from DeepCdrObjectHandlingType; the handler
                        // then runs with the action's token and the event's account as current
                        // account.
                        var deepCdrResult = await _deepCdrObjectHandlingFactory.Create(
                                deepCdrEventData.DeepCdrObjectHandlingType,
                                new DeepCdrHandlingData(objectMessage, storageMessage, scanMessage, deepCdrEventData.CdrConvertedName) { CurrentAccount = accountMessage })
                            .Execute(cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = deepCdrResult.Exception.ToRemediationError(),
                            RemediationResult = deepCdrResult.RemediationResult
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
                        // This first parse only serves to reach the source storage metadata and
                        // its protocol type.
                        var moveEventData =
                            JsonParser<FileMoveCopyMetadata>.Deserialize(remediationActionStartEvent.ActionDetails.ActionMetadata);
                        if (moveEventData is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        var sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(moveEventData.SourceStorageMetadata);
                        if (sourceStorageMessage is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        // The metadata is then parsed again with the source protocol type, and
                        // that result replaces the first one; the object download information and
                        // original path come from this second parse.
                        moveEventData = ObjectMoveEventDataHelper.ExtractObjectMoveEventData(
                            remediationActionStartEvent.ActionDetails.ActionMetadata, sourceStorageMessage.StorageType.ProtocolType);

                        // The source storage comes from the action metadata, the destination is
                        // this event's storage, and the event's account is used for the
                        // destination.
                        var moveResponse = await _mediator.Send(new MoveObjectCommandRequest(sourceStorageMessage,
                                storageMessage, objectMessage, scanMessage, moveEventData.ObjectDownloadInformation,
                                moveEventData.OriginalObjectPath) { DestinationAccount = accountMessage },
                            cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = moveResponse.Exception.ToRemediationError(),
                            RemediationResult = moveResponse.RemediationResult
                        };
                        break;
                    }

                    case RemediationActionType.Delete:
                    case RemediationActionType.DeleteSanitized:
                    {
                        // Deletes from this event's storage with this event's account; plain and
                        // sanitized deletes take the same path.
                        var deleteResponse = await _mediator.Send(new DeleteObjectCommandRequest(storageMessage, objectMessage) { Account = accountMessage },
                            cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = deleteResponse.Exception.ToRemediationError(),
                            RemediationResult = deleteResponse.RemediationResult
                        };
                        break;
                    }

                    default:
                        // An action type with no case ends up in the general catch and is reported
                        // as Fail.
                        throw new ArgumentOutOfRangeException(nameof(remediationActionStartEvent.ActionDetails.ActionType));
                }
            }
            catch (OperationCanceledException operationCanceledException)
            {
                // Placed first so cancellations, including TaskCanceledException, are reported as
                // Cancelled rather than Fail.
                Log.Information(operationCanceledException, "Remediation cancelled for object " + logInfo.Template + ".", logInfo.DataObjects);

                remediationActionResult = new RemediationActionResult
                {
                    RemediationResult = RemediationResult.Cancelled,
                    RemediationError = operationCanceledException.ToRemediationError()
                };
            }
            catch (FailedToCreateMessagesException failedObjectException)
            {
                // Malformed metadata found inside a branch ends the same way as malformed metadata
                // found before the switch.
                Log.Error(failedObjectException, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.ActionDetails.ActionType, remediationActionStartEvent.StorageProtocolType);

                remediationActionResult = new RemediationActionResult
                {
                    RemediationError = failedObjectException.ToRemediationError(),
                    RemediationResult = RemediationResult.Fail
                };
            }
            catch (Exception e)
            {
                // Catches everything else, including the unsupported tagging request.
                Log.Error(e, "Failed to execute remediation for object " + logInfo.Template + ".", logInfo.DataObjects);

                remediationActionResult = new RemediationActionResult
                {
                    RemediationError = e.ToRemediationError(),
                    RemediationResult = RemediationResult.Fail
                };
            }
        }
        finally
        {
            if (remediationActionResult is not null)
            {
                // Publishes with CancellationToken.None because the publish method throws on a
                // cancelled token. Passing the handler token would stop a cancelled action from
                // ever reporting Cancelled.
                await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult, remediationMetadata, CancellationToken.None).ConfigureAwait(false);
            }

            // Runs on every path after registration, including the early return for a failed
            // pre-process result, so the registered source does not stay in the map.
            _cancellationEventHandler.RemoveCtFromCancellationMap(objectMessage.ScanId, remediationActionStartEvent.Id, objectMessage.Id, false);
        }
    }

    /// <summary>
    /// Builds the completion event by copying the identifiers, storage and account metadata,
    /// remediation type and retry count from the start event. The outcome and error come from the
    /// result, and the given metadata is used as the action metadata.
    /// </summary>
    private async Task PublishRemediationActionCompletedEvent(
        RemediationActionStartEvent remediationActionStartEvent, RemediationActionResult result, string metadata, CancellationToken cancellationToken)
    {
        // Callers on the publishing path in the finally pass CancellationToken.None so that this
        // check cannot fire there.
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBus.PublishRemediationActionCompletedEvent(new RemediationActionCompletedEvent
            {
                TenantId = remediationActionStartEvent.TenantId,
                ObjectId = remediationActionStartEvent.ObjectId,
                ScanInstanceId = remediationActionStartEvent.ScanInstanceId,
                ActionDetails = new RemediationActionDetails { ActionId = remediationActionStartEvent.ActionDetails.ActionId, ActionType = remediationActionStartEvent.ActionDetails.ActionType, ActionMetadata = metadata },
                RetryCount = remediationActionStartEvent.RetryCount,
                RemediationError = result.RemediationError,
                Result = result.RemediationResult,
                StorageMetadata = remediationActionStartEvent.StorageMetadata, StorageProtocolType = remediationActionStartEvent.StorageProtocolType,
                AccountMetadata = remediationActionStartEvent.AccountMetadata, RemediationType = remediationActionStartEvent.RemediationType
            }, cancellationToken)
            .ConfigureAwait(false);
    }
       
    /// <summary>
    /// Answers a download-information request. Malformed input or any exception becomes a Failed
    /// response instead of being passed back to the event bus.
    /// </summary>
    private async Task<GetObjectInformationResponse> GetObjectInformationRpcEventHandler(
        GetObjectInformationRpcEvent getObjectInformationRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var getObjectInformation =
                JsonParser<ObjectMessage>.Deserialize(getObjectInformationRpcEvent.ObjectMetadata);
            var storageMessage = JsonParser<StorageMessage>.Deserialize(getObjectInformationRpcEvent.StorageMetadata);
            var accountMessage = JsonParser<AccountMessage>.Deserialize(getObjectInformationRpcEvent.AccountMetadata);
            // Any of the three messages missing gives Failed without calling the builder.
            if (getObjectInformation is null || storageMessage is null || accountMessage is null)
            {
                return new GetObjectInformationResponse
                {
                    Result = RpcResponse.ResultType.Failed
                };
            }

            // A null path is passed to the builder as an empty string, while
            // ObjectNameWithFolderStructure gets the path as it is, null included.
            return new GetObjectInformationResponse
            {
                Result = RpcResponse.ResultType.Success,
                DownloadObjectInformation = await _objectInformationBuilder.CreateSdkDownloadObjectInformation(
                    getObjectInformation.Path ?? string.Empty, storageMessage, accountMessage, cancellationToken),
                ObjectNameWithFolderStructure = getObjectInformation.Path
            };
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to get object download information");
            return new GetObjectInformationResponse
            {
                Result = RpcResponse.ResultType.Failed
            };
        }
    }

    /// <summary>
    /// Runs synchronously: it drops every cancellation entry held for the stopped scan, then
    /// returns a completed task.
    /// </summary>
    private Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId, true);

        return Task.CompletedTask;
    }
        
    /// <summary>
    /// Renames a CDR-converted object back to its original name after resolving its identity id.
    /// Only a Success result from the rollback command gives a Success response.
    /// </summary>
    private async Task<RollbackToOriginalRpcResponse> RollbackActionRpcEventHandler(
        RollbackToOriginalRpcEvent rollbackToOriginalRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ObjectMessage objectMessage;
        ScanMessage scanMessage;
        SmbStorageMessage storageMessage;
        AccountMessage accountMessage;
        
        try
        {
            (objectMessage, scanMessage) =
                DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage>(
                    rollbackToOriginalRpcEvent.ObjectMetadata, rollbackToOriginalRpcEvent.ScanMetadata);
            (var storage, accountMessage) = DeserializerDataHelper.DeserializeMessages<StorageMessage, AccountMessage>(
                rollbackToOriginalRpcEvent.StorageMetadata, rollbackToOriginalRpcEvent.AccountMetadata);
            storageMessage = SmbStorageMessage.From(storage, accountMessage);
        }
        catch (FailedToCreateMessagesException failedObjectException)
        {
            Log.Error(failedObjectException, "Failed to execute rollback for {storageProtocolType}.", rollbackToOriginalRpcEvent.StorageProtocolType);

            // Malformed input fails before any identity lookup or rename is attempted.
            return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Failed };
        }

        // The object is identified by its path, hash, storage id, scan processing type and
        // last-modified time.
        var objectIdRequest = new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(objectMessage.Path,
            objectMessage.Hash, storageMessage.Id, scanMessage.GetProcessingType(), objectMessage.LastModified));

        // The query goes to the identity store as a JSON-serialized request over an RPC on the
        // event bus.
        var objectIdRpcResponse = await _eventBus.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
            ObjectIdentityDbEventType.ObjectIdentity, JsonParser<GetObjectIdentityDbRequest>.Serialize(objectIdRequest)), cancellationToken).ConfigureAwait(false);


        // The target name is derived from the current object name and the CDR-converted name, and
        // the identity id comes from the RPC response.
        var rollBackToOriginalCommandResponse = await _mediator.Send(new RollbackToOriginalCommandRequest
        (objectMessage, storageMessage, RenameObjectHelpers.GetRollbackObjectName(objectMessage.Name, rollbackToOriginalRpcEvent.CdrConvertedName),
            objectIdRpcResponse.ObjectIdentityId, scanMessage.GetProcessingType()) { Account = accountMessage },
            cancellationToken).ConfigureAwait(false);

        // Every other result, Cancelled included, is reported as Failed. Exceptions from the
        // lookup or the command are not caught here and reach the caller.
        if (rollBackToOriginalCommandResponse.RemediationResult != RemediationResult.Success)
        {
            return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Failed };
        }

        return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Success };
    }
}
