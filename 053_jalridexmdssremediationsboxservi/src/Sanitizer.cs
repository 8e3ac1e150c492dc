/*
 * Produces the sanitized copy of a scanned Box object and records it in the identity store.
 * Sanitize first asks for the original's identity over RPC. It then downloads the sanitized
 * stream, checks its name, uploads it through a MediatR command, and links a new CdrSanitized
 * identity to the original. When the upload goes to a different storage than the source, it also
 * records a Moved action. Metadata is copied last when the helpers allow it. A failed lookup, a
 * DeepCdrPostActionException during download, a bad name, a failed upload or a failed identity
 * creation each return a SanitizationResult carrying an exception instead of throwing.
 */
using MediatR;
using Newtonsoft.Json;
using jalridex.mdcs.box;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// All three collaborators are required at construction. The class keeps no per-call state in
    /// fields.
    /// </summary>
    internal sealed class Sanitizer : ISanitizer
    {
        private readonly IMediator _mediator;
        private readonly IEventBusService _eventBusService;
        private readonly ISanitizedObjectRetriever _sanitizedObjectRetriever;

        public Sanitizer(IMediator mediator, IEventBusService eventBusService, ISanitizedObjectRetriever sanitizedObjectRetriever)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _sanitizedObjectRetriever = sanitizedObjectRetriever ?? throw new ArgumentNullException(nameof(sanitizedObjectRetriever));
        }

        public async Task<SanitizationResult> Sanitize(SanitizerData sanitizerData, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Computed once and reused for both the lookup and the later create-and-link request,
            // so the new identity is filed under the same processing type the original was found
            // with.
            var processingType = sanitizerData.Scan.GetProcessingType();

            // The lookup runs before any download, so an unknown original fails without fetching
            // the sanitized file. Its ObjectIdentityId is needed later to link the sanitized copy.
            var objectIdentityDbEventRpcResponse = await GetObjectIdentityInfo(sanitizerData, processingType, cancellationToken).ConfigureAwait(false);
            if (objectIdentityDbEventRpcResponse.Result != RpcResponse.ResultType.Success)
            {
                // The exception is only packed into the result, not thrown, so callers must read
                // Exception to see the cause.
                var exception = new ArgumentNullException(nameof(objectIdentityDbEventRpcResponse), $"ObjectIdentity cannot be found for {sanitizerData.OriginalObject.Path}");
                return new SanitizationResult
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = exception
                };
            }

            // Starts as Stream.Null so the finally block has a stream to dispose when the
            // retriever throws before assigning one.
            var sanitizedCdrStream = Stream.Null;
            try
            {
                try
                {
                    // Only DeepCdrPostActionException becomes a Failed result. Any other exception
                    // from the retriever leaves Sanitize after the finally block disposes the
                    // stream.
                    sanitizedCdrStream = await _sanitizedObjectRetriever.GetSanitizedCdrObject(sanitizerData, cancellationToken).ConfigureAwait(false);
                }
                catch (DeepCdrPostActionException deepCdrPostActionException)
                {
                    Log.Error(deepCdrPostActionException, "An error has occurred during downloading sanitized object ({sanitizedObjectName}) from MetaDefender Core ({metaDefenderCoreUrl})",
                        sanitizerData.SanitizedObject.Name, sanitizerData.ScanInstanceMessage.Url);
                    return new SanitizationResult
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = deepCdrPostActionException
                    };
                }

                // The name check comes after the download, so an invalid name is found only once
                // the stream is already open; finally disposes it on this return.
                if (!PathHelper.IsObjectNameValid(sanitizerData.SanitizedObject.Name))
                {
                    Log.Error("The name of the sanitized object {sanitizedObjectName} contains invalid characters", sanitizerData.SanitizedObject.Name);
                    return new SanitizationResult
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = new SanitizationException($"The name of the sanitized object {sanitizerData.SanitizedObject.Name} contains invalid characters")
                    };
                }

                // The cast requires the destination storage to be a BoxStorageMessage; any other
                // StorageMessage type throws InvalidCastException here.
                var storage = (BoxStorageMessage)sanitizerData.StorageToUploadSanitizedObject;

                // The upload reuses the sanitized object's path. GetBoxUserInfo runs while the
                // request is built, and its ObjectUploadException escapes Sanitize instead of
                // becoming a result.
                var uploadObjectResponse = await _mediator.Send(
                        new UploadObjectCommandRequest(sanitizedCdrStream, sanitizerData.SanitizedObject, storage, sanitizerData.SanitizedObject.Path, sanitizerData.SourceStorage, GetBoxUserInfo(sanitizerData)) { Account = sanitizerData.AccountToUploadSanitizedObject },
                        cancellationToken)
                    .ConfigureAwait(false);

                // A non-success upload passes its own RemediationResult and Exception through
                // unchanged, so callers see the status the upload handler chose, which need not be
                // Failed. Logging happens only when an exception came back.
                if (uploadObjectResponse.RemediationResult != RemediationResult.Success)
                {
                    if (uploadObjectResponse.Exception != null)
                    {
                        Serilog.Log.Error(uploadObjectResponse.Exception, "An error has occurred during uploading sanitized object ({sanitizedObjectName}) to the destination storage ({destinationStorage})",
                            sanitizerData.SanitizedObject.Name, sanitizerData.StorageToUploadSanitizedObject.Id);
                    }

                    return new SanitizationResult
                    {
                        RemediationResult = uploadObjectResponse.RemediationResult,
                        Exception = uploadObjectResponse.Exception
                    };
                }

                // Links a new CdrSanitized identity to the original's ObjectIdentityId. It uses
                // the etag, path and modified time returned by the upload, not values from
                // sanitizerData, so the record describes the object as stored.
                var createObjectIdentityDbEventRpcResponse = await _eventBusService
                    .PublishRpc<ObjectIdentityDbEventRpcResponse>(
                        new ObjectIdentityDbRpcEvent(
                            ObjectIdentityDbEventType.CreateAndLinkObjectIdentityDbRequest,
                            JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(
                                new CreateAndLinkObjectIdentityDbRequest { ObjectIdentityId = objectIdentityDbEventRpcResponse.ObjectIdentityId, CreateAndLinkObjectIdentityData = new CreateAndLinkObjectIdentityData(
                                        uploadObjectResponse.UploadObjectResult.Etag,
                                        uploadObjectResponse.UploadObjectResult.Path,
                                        sanitizerData.SourceStorage.Id,
                                        processingType,
                                        ObjectIdentityType.CdrSanitized,
                                        IdentityActionRemediationType.Sanitized,
                                        uploadObjectResponse.UploadObjectResult.LastModifiedTime) }
                            ), MessagePriority.Medium) { TenantId = null },
                        cancellationToken).ConfigureAwait(false);

                if (createObjectIdentityDbEventRpcResponse.Result != RpcResponse.ResultType.Success)
                {
                    Serilog.Log.Error("ObjectIdentity cannot be created for the sanitized object {sanitizedObjectName}", sanitizerData.SanitizedObject.Name);
                    return new SanitizationResult
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = new SanitizationException($"ObjectIdentity cannot be created for the sanitized object {sanitizerData.SanitizedObject.Name}")
                    };
                }

                // Moved is recorded against the new sanitized identity only when source and
                // destination storage Ids differ. Its timestamp is DateTime.UtcNow at the time of
                // this call.
                if (!IsUploadedToTheSameStorage(sanitizerData))
                {
                    await _eventBusService
                        .PublishRpc<ObjectIdentityDbEventRpcResponse>(
                            new ObjectIdentityDbRpcEvent(
                                ObjectIdentityDbEventType.UpdateObjectIdentityActionsDbRequest,
                                JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(
                                    new UpdateObjectIdentityActionsDbRequest { ObjectIdentityId = createObjectIdentityDbEventRpcResponse.ObjectIdentityId, RemediationDetails = new RemediationDetails(DateTime.UtcNow, uploadObjectResponse.UploadObjectResult.Path, IdentityActionRemediationType.Moved) }), MessagePriority.Medium) { TenantId = null },
                            cancellationToken).ConfigureAwait(false);
                }

                // Runs only after identity creation succeeded. A non-success copy response is
                // logged inside and does not change the Success result returned below.
                await TryCopyObjectMetadata(sanitizerData.SourceStorage, sanitizerData.StorageToUploadSanitizedObject, sanitizerData.OriginalObject, uploadObjectResponse, cancellationToken)
                    .ConfigureAwait(false);

                return new SanitizationResult
                {
                    RemediationResult = RemediationResult.Success
                };
            }
            finally
            {
                // Runs on every return inside the try, including the early failure returns, and
                // also when an exception escapes.
                await sanitizedCdrStream.DisposeAsync();
            }
        }

        /// <summary>
        /// Does nothing when CopyObjectMetadataHelper rejects the source and destination pair, or
        /// when UploadObjectHelper cannot build a message from the upload result. A non-success
        /// response is logged with the original object's log template and data.
        /// </summary>
        private async Task TryCopyObjectMetadata(StorageMessage sourceStorageMessage, StorageMessage destinationStorageMessage, ObjectMessage originalObjectMessage,
            UploadObjectCommandResponse uploadResponse, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (!CopyObjectMetadataHelper.CanCopyMetadata(sourceStorageMessage, destinationStorageMessage))
            {
                return;
            }

            var newObjectMessage = UploadObjectHelper.CopyObjectMessage(originalObjectMessage, uploadResponse.UploadObjectResult);
            if (newObjectMessage == null)
            {
                return;
            }

            var copyObjectMetadataResponse = await _mediator
                .Send(new CopyObjectMetadataCommandRequest(sourceStorageMessage, destinationStorageMessage, originalObjectMessage, newObjectMessage), cancellationToken)
                .ConfigureAwait(false);

            if (copyObjectMetadataResponse.RemediationResult != RemediationResult.Success)
            {
                var logInfo = originalObjectMessage.GetLogInfo();

                Serilog.Log.Error($"Failed to copy metadata from object {logInfo.Template}.", logInfo.DataObjects);
            }
        }

        /// <summary>
        /// Chooses the Box user for the upload. For a different destination storage, it is the
        /// destination's BoxStorageSource.UserId. For the same storage, it is read from the
        /// sanitized object's ObjectStorageMetadata JSON, and a null deserialization result throws
        /// ObjectUploadException.
        /// </summary>
        private static BoxUploadInfo GetBoxUserInfo(SanitizerData sanitizerData)
        {
            if (!IsUploadedToTheSameStorage(sanitizerData))
            {
                return new BoxUploadInfo(((BoxStorageMessage)sanitizerData.StorageToUploadSanitizedObject).BoxStorageSource.UserId);
            }

            var sourceObjectStorageMetadata = JsonParser<BoxObjectStorageMetadata>.Deserialize(sanitizerData.SanitizedObject.ObjectStorageMetadata);

            if (sourceObjectStorageMetadata == null)
            {
                throw new ObjectUploadException("Failed to deserialize object ObjectStorageMetadata");
            }

            return new BoxUploadInfo(sourceObjectStorageMetadata.UserId);
        }

        /// <summary>
        /// This comparison decides both the upload user in GetBoxUserInfo and whether a Moved
        /// action is recorded.
        /// </summary>
        private static bool IsUploadedToTheSameStorage(SanitizerData sanitizerData)
        {
            return sanitizerData.SourceStorage.Id.Equals(sanitizerData.StorageToUploadSanitizedObject.Id);
        }

        /// <summary>
        /// The query key is the original's path, hash, source storage Id, processing type and
        /// last-modified time. Options come from the ObjectIdentityDbRpcEvent case in
        /// EventBusService.GetOptions.
        /// </summary>
        private async Task<ObjectIdentityDbEventRpcResponse> GetObjectIdentityInfo(SanitizerData sanitizerData, ProcessingType processingType, CancellationToken cancellationToken)
        {
            return await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(
                    new ObjectIdentityDbRpcEvent(
                        ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                        JsonParser<GetObjectIdentityDbRequest>.Serialize(
                            new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(
                                sanitizerData.OriginalObject.Path,
                                sanitizerData.OriginalObject.Hash,
                                sanitizerData.SourceStorage.Id,
                                processingType,
                                sanitizerData.OriginalObject.LastModified))), MessagePriority.Medium) { TenantId = null },
                    cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
