using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.remediations.smb.service.Extensions;
using MediatR;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.smb.service;

internal sealed class RemediationActionsService : IRemediationActionsService
{
    private readonly IEventBusService _eventBus;
    private readonly ICancellationEventHandler _cancellationEventHandler;
    private readonly IObjectInformationBuilder _objectInformationBuilder;
    private readonly IMediator _mediator;
    private readonly ISanitizer _sanitizer;
    private readonly IDeepCdrObjectHandlingFactory _deepCdrObjectHandlingFactory;

    public RemediationActionsService(IEventBusService eventBus, ICancellationEventHandler cancellationEventHandler,
        IObjectInformationBuilder objectInformationBuilder, IMediator mediator, ISanitizer sanitizer,
        IDeepCdrObjectHandlingFactory deepCdrObjectHandlingFactory)
    {
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _cancellationEventHandler = cancellationEventHandler ?? throw new ArgumentNullException(nameof(cancellationEventHandler));
        _objectInformationBuilder = objectInformationBuilder ??
                                    throw new ArgumentNullException(nameof(objectInformationBuilder));
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _sanitizer = sanitizer ?? throw new ArgumentNullException(nameof(sanitizer));
        _deepCdrObjectHandlingFactory = deepCdrObjectHandlingFactory ??
                                        throw new ArgumentNullException(nameof(deepCdrObjectHandlingFactory));
    }
        
    public async Task OnStarted(CancellationToken cancellationToken = default)
    {
        // The scan-stopped subscription is made first, so cancellations can be handled before any
        // remediation requests arrive.
        await _eventBus.SubscribeToScanStoppedEvent(ScanStoppedEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBus.SubscribeToGetObjectInformationRpcEvent(GetObjectInformationRpcEventHandler, cancellationToken).ConfigureAwait(false);
        await _eventBus.SubscribeToRemediationActionStartEvent(RemediationActionStartEventHandler, cancellationToken).ConfigureAwait(false);

        await _eventBus.SubscribeToRollbackOnSourceRpcEvent(RollbackActionRpcEventHandler, cancellationToken).ConfigureAwait(false);
    }

    private async Task RemediationActionStartEventHandler(RemediationActionStartEvent remediationActionStartEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        RemediationActionResult? remediationActionResult = null;

        var remediationMetadata = remediationActionStartEvent.RemediationMetadata;

        ObjectMessage objectMessage;
        ScanMessage scanMessage;
        SmbStorageMessage storageMessage;

        try
        {
            (objectMessage, scanMessage, storageMessage) =
                DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage, SmbStorageMessage>(
                    remediationActionStartEvent.ObjectMetadata, remediationActionStartEvent.ScanMetadata,
                    remediationActionStartEvent.StorageMetadata);
        }
        catch (FailedToCreateMessagesException failedObjectException)
        {
            Log.Error(failedObjectException, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.Action, remediationActionStartEvent.StorageProtocolType);
            
            remediationActionResult = new RemediationActionResult
            {
                RemediationError = failedObjectException.ToRemediationError(),
                RemediationResult = RemediationResult.Fail
            };

            // Deserialization failed before any cancellation source was registered, so the failure
            // is reported here and the method returns without reaching the finally block's
            // cleanup.
            await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult, remediationMetadata, cancellationToken).ConfigureAwait(false);
            
            return;
        }

        // The source is tied to the incoming token and registered under the event id and scan id,
        // so a scan-stopped event can cancel this action through it. Once this line has run, the
        // finally block below must always remove the entry again.
        var cancellationTokenSource = _cancellationEventHandler.RegisterCancellationTokenSource(
            remediationActionStartEvent.Id, objectMessage.ScanId, cancellationToken);
        var logInfo = objectMessage.GetLogInfo();

        try
        {
            try
            {
                switch (remediationActionStartEvent.Action)
                {
                    case RemediationActionType.Tag:
                        // Tagging on SMB is reported as a failed result through the generic
                        // exception handler; it does not crash the handler.
                        throw new NotImplementedException("Object tagging is not supported by Smb storage");

                    case RemediationActionType.Sanitize:
                    {
                        var sanitizationEventData =
                            JsonParser<ObjectSanitizationEventData>.Deserialize(remediationActionStartEvent.RemediationMetadata);
                        if (sanitizationEventData is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        var preProcessResult = sanitizationEventData.PreProcessResult;
                        // A missing pre-process result means sanitization goes ahead. Any
                        // non-success result is passed straight through as the outcome, by casting
                        // it to RemediationResult, which assumes the two enums share values. The
                        // return still runs the finally block, so the result is published.
                        if (preProcessResult is not null && preProcessResult.Result != PreProcessRemediationResult.Success)
                        {
                            remediationActionResult = new RemediationActionResult
                            {
                                RemediationResult = (RemediationResult)preProcessResult.Result,
                                RemediationError = preProcessResult.RemediationError
                            };
                            return;
                        }

                        // The source storage defaults to the target storage and is overridden only
                        // when separate source metadata is supplied.
                        StorageMessage sourceStorageMessage = storageMessage;
                        if (sanitizationEventData.SourceStorageMetadata != null)
                        {
                            sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(sanitizationEventData.SourceStorageMetadata);
                            if (sourceStorageMessage is null)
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

                        var sanitizationResult = await _sanitizer.Sanitize(new SanitizerData(objectMessage, sanitizedObjectMessage,
                                storageMessage, scanMessage, sanitizationEventData.MetaDefenderCoreApiKey,
                                sanitizationEventData.MetaDefenderCoreUrl, sanitizationEventData.ScanDataId,
                                sanitizationEventData.CoreSessionCookie, sourceStorageMessage,
                                sanitizationEventData.CdrConvertedName),
                            cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = sanitizationResult.Exception.ToRemediationError(),
                            RemediationResult = sanitizationResult.RemediationResult,
                            ShouldRollback = sanitizationResult.RemediationResult != RemediationResult.Success
                        };
                        break;
                    }

                    case RemediationActionType.DeepCdr:
                    case RemediationActionType.DeepCdrKeepOriginal:
                    case RemediationActionType.DeepCdrMoveOriginal:
                    {
                        var deepCdrEventData =
                            JsonParser<ObjectDeepCdrEventData>.Deserialize(remediationActionStartEvent.RemediationMetadata);
                        if (deepCdrEventData is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        var deepCdrResult = await _deepCdrObjectHandlingFactory.Create(
                                storageMessage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.DeepCdrObjectHandlingType,
                                new DeepCdrHandlingData(objectMessage, storageMessage, scanMessage, deepCdrEventData.CdrConvertedName))
                            .Execute(cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = deepCdrResult.Exception.ToRemediationError(),
                            RemediationResult = deepCdrResult.RemediationResult,
                            ShouldRollback = RollbackHelpers.CanDoRollback(remediationActionStartEvent.RetryCount)
                        };
                        break;
                    }

                    case RemediationActionType.Move:
                    case RemediationActionType.Copy:
                    case RemediationActionType.Quarantine:
                    {
                        var moveEventData =
                            JsonParser<ObjectMoveEventData>.Deserialize(remediationActionStartEvent.RemediationMetadata);
                        if (moveEventData is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        var sourceStorageMessage = JsonParser<StorageMessage>.Deserialize(moveEventData.SourceStorageMetadata);
                        if (sourceStorageMessage is null)
                        {
                            throw new FailedToCreateMessagesException();
                        }

                        // The metadata is parsed a second time using the source protocol type,
                        // because the protocol determines the shape of the download information.
                        moveEventData = ObjectMoveEventDataHelper.ExtractObjectMoveEventData(
                            remediationActionStartEvent.RemediationMetadata, sourceStorageMessage.StorageType.ProtocolType);

                        var moveResponse = await _mediator.Send(new MoveObjectCommandRequest(sourceStorageMessage,
                                storageMessage, objectMessage, scanMessage, moveEventData.ObjectDownloadInformation,
                                moveEventData.OriginalObjectPath),
                            cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = moveResponse.Exception.ToRemediationError(),
                            RemediationResult = moveResponse.RemediationResult
                        };
                        break;
                    }

                    case RemediationActionType.Delete:
                    {
                        var deleteResponse = await _mediator.Send(new DeleteObjectCommandRequest(storageMessage, objectMessage),
                            cancellationTokenSource.Token).ConfigureAwait(false);

                        remediationActionResult = new RemediationActionResult
                        {
                            RemediationError = deleteResponse.Exception.ToRemediationError(),
                            RemediationResult = deleteResponse.RemediationResult
                        };
                        break;
                    }

                    default:
                        throw new ArgumentOutOfRangeException(nameof(remediationActionStartEvent.Action));
                }
            }
            catch (OperationCanceledException operationCanceledException)
            {
                Log.Information(operationCanceledException, "Remediation cancelled for object " + logInfo.Template + ".", logInfo.DataObjects);

                remediationActionResult = new RemediationActionResult
                {
                    RemediationResult = RemediationResult.Cancelled,
                    RemediationError = operationCanceledException.ToRemediationError()
                };
            }
            catch (FailedToCreateMessagesException failedObjectException)
            {
                Log.Error(failedObjectException, "Failed to execute remediation {remediationType} for {storageProtocolType}.", remediationActionStartEvent.Action, remediationActionStartEvent.StorageProtocolType);

                remediationActionResult = new RemediationActionResult
                {
                    RemediationError = failedObjectException.ToRemediationError(),
                    RemediationResult = RemediationResult.Fail
                };
            }
            catch (Exception e)
            {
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
            // The result stays null only when no branch set it, such as an exception thrown from
            // the catch blocks themselves. In that case no completion event is published.
            if (remediationActionResult is not null)
            {
                // CancellationToken.None is used so that the outcome is still reported when the
                // action itself was cancelled. Passing the cancelled token would make
                // PublishRemediationActionCompletedEvent throw before it publishes anything.
                await PublishRemediationActionCompletedEvent(remediationActionStartEvent, remediationActionResult, remediationMetadata, CancellationToken.None).ConfigureAwait(false);
            }

            // The map entry is removed even when publishing throws, so finished actions never stay
            // registered for cancellation.
            _cancellationEventHandler.RemoveCtFromCancellationMap(objectMessage.ScanId, remediationActionStartEvent.Id);
        }
    }

    private async Task PublishRemediationActionCompletedEvent(
        RemediationActionStartEvent remediationActionStartEvent, RemediationActionResult result, string metadata, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _eventBus.PublishRemediationActionCompletedEvent(new RemediationActionCompletedEvent(
                remediationActionStartEvent.ObjectId,
                remediationActionStartEvent.Action,
                metadata,
                remediationActionStartEvent.RetryCount,
                result.RemediationError,
                result.RemediationResult,
                remediationActionStartEvent.StorageMetadata, remediationActionStartEvent.StorageProtocolType, result.ShouldRollback), cancellationToken)
            .ConfigureAwait(false);
    }
       
    private Task<GetObjectInformationResponse> GetObjectInformationRpcEventHandler(
        GetObjectInformationRpcEvent getObjectInformationRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var getObjectInformation =
                JsonParser<GetObjectInformation>.Deserialize(getObjectInformationRpcEvent.ObjectMetadata);
            var storageMessage = JsonParser<SmbStorageMessage>.Deserialize(getObjectInformationRpcEvent.StorageMetadata);
            // Either payload failing to parse produces a Failed RPC response, never an exception
            // back to the caller.
            if (getObjectInformation is null || storageMessage is null)
            {
                return Task.FromResult(new GetObjectInformationResponse
                {
                    Result = RpcResponse.ResultType.Failed
                });
            }

            return Task.FromResult(new GetObjectInformationResponse
            {
                Result = RpcResponse.ResultType.Success,
                DownloadObjectInformation = _objectInformationBuilder.CreateSdkDownloadObjectInformation(
                    getObjectInformation.ObjectPath ?? string.Empty, storageMessage)
            });
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to get object download information");
            return Task.FromResult(new GetObjectInformationResponse
            {
                Result = RpcResponse.ResultType.Failed
            });
        }
    }

    private Task ScanStoppedEventHandler(ScanStoppedEvent stoppedEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Dropping every entry for the scan is how pending remediations for that scan are
        // abandoned once it stops.
        _cancellationEventHandler.RemoveAllCtFromCancellationMap(stoppedEvent.ScanId);

        return Task.CompletedTask;
    }
        
    private async Task<RollbackToOriginalRpcResponse> RollbackActionRpcEventHandler(
        RollbackToOriginalRpcEvent rollbackToOriginalRpcEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        ObjectMessage objectMessage;
        ScanMessage scanMessage;
        SmbStorageMessage storageMessage;
        
        try
        {
            (objectMessage, scanMessage, storageMessage) =
                DeserializerDataHelper.DeserializeMessages<ObjectMessage, ScanMessage, SmbStorageMessage>(
                    rollbackToOriginalRpcEvent.ObjectMetadata, rollbackToOriginalRpcEvent.ScanMetadata, rollbackToOriginalRpcEvent.StorageMetadata);
        }
        catch (FailedToCreateMessagesException failedObjectException)
        {
            Log.Error(failedObjectException, "Failed to execute rollback for {storageProtocolType}.", rollbackToOriginalRpcEvent.StorageProtocolType);

            return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Failed };
        }

        var objectIdRequest = new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(objectMessage.Path,
            objectMessage.Hash, storageMessage.Id, scanMessage.GetProcessingType(), objectMessage.LastModified));

        // The identity lookup goes out over the event bus, and the id it returns is what the
        // rollback command uses to find the stored original.
        var objectIdRpcResponse = await _eventBus.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
            ObjectIdentityDbEventType.ObjectIdentity, JsonParser<GetObjectIdentityDbRequest>.Serialize(objectIdRequest)), cancellationToken).ConfigureAwait(false);


        var rollBackToOriginalCommandResponse = await _mediator.Send(new RollbackToOriginalCommandRequest
        (objectMessage, storageMessage, RenameObjectHelpers.GetRollbackObjectName(objectMessage.Name, rollbackToOriginalRpcEvent.CdrConvertedName),
            objectIdRpcResponse.ObjectIdentityId, scanMessage.GetProcessingType()),
            cancellationToken).ConfigureAwait(false);

        // Every non-success remediation result, including Cancelled, is reported as a Failed RPC
        // response.
        if (rollBackToOriginalCommandResponse.RemediationResult != RemediationResult.Success)
        {
            return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Failed };
        }

        return new RollbackToOriginalRpcResponse { Result = RpcResponse.ResultType.Success };
    }
}
