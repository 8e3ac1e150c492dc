/*
 * Uploads a CDR-sanitized copy of an object and registers it as a new object identity. The
 * original's identity is looked up first; only then is the sanitized stream fetched, its name
 * checked and the stream uploaded to a Google Cloud storage through MediatR. After a successful
 * upload, a CdrSanitized identity is created and linked to the original's. When the destination is
 * a different storage from the source, a General action is also recorded on the new identity.
 * Failures come back as a SanitizationResult, mostly logged, and the fetched stream is disposed on
 * every path once retrieval was attempted.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations.googlecloud.service
{
    /// <summary>
    /// Holds only its injected services, so one instance can serve many Sanitize calls.
    /// </summary>
    internal sealed class Sanitizer : ISanitizer
    {
        private readonly IMediator _mediator;
        private readonly IEventBusService _eventBusService;
        private readonly ISanitizedObjectRetriever _sanitizedObjectRetriever;

        public Sanitizer(IMediator mediator, IEventBusService eventBusService,
            ISanitizedObjectRetriever sanitizedObjectRetriever)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _sanitizedObjectRetriever = sanitizedObjectRetriever ?? throw new ArgumentNullException(nameof(sanitizedObjectRetriever));
        }

        public async Task<SanitizationResult> Sanitize(SanitizerData sanitizerData,
            CancellationToken cancellationToken = default)
        {
            // This is the only direct cancellation check; later steps receive the token.
            cancellationToken.ThrowIfCancellationRequested();
            var processingType = sanitizerData.Scan.GetProcessingType();

            // A missing original identity stops the work before anything is downloaded.
            var objectIdentityDbEventRpcResponse = await GetObjectIdentityInfo(sanitizerData, processingType, cancellationToken).ConfigureAwait(false);

            if (objectIdentityDbEventRpcResponse.Result != RpcResponse.ResultType.Success)
            {
                // An RPC result other than Success is reported as an ArgumentNullException with
                // the original path. Nothing is logged on this path.
                return new SanitizationResult
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = new ArgumentNullException(nameof(objectIdentityDbEventRpcResponse),
                        $"ObjectIdentity cannot be found for {sanitizerData.OriginalObject.Path}")
                };
            }
            
            // Stream.Null is a placeholder, so the finally can dispose something even when the
            // retriever throws before returning a stream.
            var sanitizedCdrObject = Stream.Null;

            try
            {
                try
                {
                    // Only DeepCdrPostActionException is turned into a Failed result. Any other
                    // exception propagates after the finally has run.
                    sanitizedCdrObject = await _sanitizedObjectRetriever.GetSanitizedCdrObject(sanitizerData, cancellationToken).ConfigureAwait(false);
                }
                catch (DeepCdrPostActionException e)
                {
                    Log.Error(e,
                        "An error has occurred during downloading sanitized object ({sanitizedObjectName}) from MetaDefender Core ({metaDefenderCoreUrl})",
                        sanitizerData.SanitizedObject.Name, sanitizerData.ScanInstanceMessage.Url);

                    return new SanitizationResult
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = e,
                    };
                }

                // The name is checked after the download, so a sanitized stream with an invalid
                // name has already been fetched and is then disposed.
                if (!PathHelper.IsObjectNameValid(sanitizerData.SanitizedObject.Name))
                {
                    Log.Error("The name of the sanitized object {sanitizedObjectName} contains invalid characters",
                        sanitizerData.SanitizedObject.Name);

                    return new SanitizationResult
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = new SanitizationException(
                            $"The name of the sanitized object {sanitizerData.SanitizedObject.Name} contains invalid characters")
                    };
                }

                // This cast throws InvalidCastException if the destination is not a Google Cloud
                // storage message.
                var destinationStorageMessage = (GoogleCloudStorageMessage)sanitizerData.StorageToUploadSanitizedObject;
                // The sanitized object's own Path is the upload location. Its account may be null.
                var uploadObjectResponse =
                    await _mediator.Send(
                        new UploadObjectCommandRequest(sanitizedCdrObject, sanitizerData.SanitizedObject,
                            destinationStorageMessage, sanitizerData.SanitizedObject.Path,
                            sanitizerData.SourceStorage) { Account = sanitizerData.AccountToUploadSanitizedObject }, cancellationToken).ConfigureAwait(false);

                // The upload result is passed through unchanged, for example Error from
                // UploadObjectCommandHandler, rather than being mapped to Failed. A log entry is
                // written only when an exception came back.
                if (uploadObjectResponse.RemediationResult != RemediationResult.Success)
                {
                    if (uploadObjectResponse.Exception != null)
                    {
                        Log.Error(uploadObjectResponse.Exception,
                            "An error has occurred during uploading sanitized object ({sanitizedObjectName}) to the destination storage ({destinationStorage})",
                            sanitizerData.SanitizedObject.Name, sanitizerData.StorageToUploadSanitizedObject.Id);
                    }

                    return new SanitizationResult
                    {
                        RemediationResult = uploadObjectResponse.RemediationResult,
                        Exception = uploadObjectResponse.Exception
                    };
                }

                // The new identity is linked to the original's identity id. It is keyed by the
                // uploaded object's etag, path and last-modified time, with the source storage id
                // and the same processing type as the lookup.
                var objectIdentityInfoResponse = await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
                    ObjectIdentityDbEventType.CreateAndLinkObjectIdentityDbRequest,
                    JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(new CreateAndLinkObjectIdentityDbRequest { ObjectIdentityId = objectIdentityDbEventRpcResponse.ObjectIdentityId, CreateAndLinkObjectIdentityData = new CreateAndLinkObjectIdentityData(uploadObjectResponse.UploadObjectResult.Etag,
                            uploadObjectResponse.UploadObjectResult.Path,
                            sanitizerData.SourceStorage.Id, processingType, ObjectIdentityType.CdrSanitized,
                            IdentityActionRemediationType.Sanitized,
                            uploadObjectResponse.UploadObjectResult.LastModifiedTime) }), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);

                if (objectIdentityInfoResponse.Result != RpcResponse.ResultType.Success)
                {
                    Log.Error("ObjectIdentity cannot be created for the sanitized object {sanitizedObjectName}", sanitizerData.SanitizedObject.Name);
                    return new SanitizationResult
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = new SanitizationException($"ObjectIdentity cannot be created for the sanitized object {sanitizerData.SanitizedObject.Name}")
                    };
                }

                // When the upload went to the source storage itself, no extra action is recorded.
                // Otherwise a General action with the uploaded path is added to the newly created
                // identity, and the reply is not read.
                if (!IsUploadedToTheSameStorage(sanitizerData))
                {
                    await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateObjectIdentityActionsDbRequest,
                        JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(new UpdateObjectIdentityActionsDbRequest { ObjectIdentityId = objectIdentityInfoResponse.ObjectIdentityId, RemediationDetails = new RemediationDetails(DateTime.UtcNow, uploadObjectResponse.UploadObjectResult.Path,
                                IdentityActionRemediationType.General) }), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);
                }
                
                return new SanitizationResult
                {
                    RemediationResult = RemediationResult.Success
                };
            }
            finally
            {
                await sanitizedCdrObject.DisposeAsync();
            }
        }

        /// <summary>
        /// Compares only the two storage ids. Two storages with the same id count as the same
        /// storage even if other fields differ.
        /// </summary>
        private static bool IsUploadedToTheSameStorage(SanitizerData sanitizerData)
        {
            return sanitizerData.SourceStorage.Id.Equals(sanitizerData.StorageToUploadSanitizedObject.Id);
        }

        /// <summary>
        /// Queries by the original object's path, hash, last-modified time, source storage id and
        /// processing type. These are the same keys MoveObjectCommandHandler uses for its lookup.
        /// </summary>
        private async Task<ObjectIdentityDbEventRpcResponse> GetObjectIdentityInfo(SanitizerData sanitizerData, ProcessingType processingType, CancellationToken cancellationToken)
        {
            var task = _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
                ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(
                    new ObjectIdentityQueryData(sanitizerData.OriginalObject.Path,sanitizerData.OriginalObject.Hash,sanitizerData.SourceStorage.Id, processingType, sanitizerData.OriginalObject.LastModified))), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);

            var result = await task;

            return result;
        }
    }
}
