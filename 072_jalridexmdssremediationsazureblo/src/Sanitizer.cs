/*
 * Every step talks to another service. Identity lookups and writes go as RPC events on the event
 * bus, the sanitized stream comes from ISanitizedObjectRetriever, and the upload is sent through
 * MediatR to the upload command handler. Most failures come back as a SanitizationResult that
 * carries an exception rather than being thrown. Cancellation and retrieval errors other than
 * DeepCdrPostActionException still propagate to the caller.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations.azureblob.service
{
    /// <summary>
    /// The sanitize remediation of one object: looks up the original's identity, fetches the engine's sanitized copy,
    /// uploads it, then records it as a sanitized identity linked to the original.
    /// </summary>
    internal sealed class Sanitizer(IMediator mediator, IEventBusService eventBusService, ISanitizedObjectRetriever sanitizedObjectRetriever) : ISanitizer
    {
        public async Task<SanitizationResult> Sanitize(SanitizerData sanitizerData, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The same processing type keys the lookup of the original and the creation of the
            // sanitized identity, so both are recorded under one processing type.
            var processingType = sanitizerData.Scan.GetProcessingType();

            // The original is looked up by path, hash, source storage id, processing type and
            // last-modified time. All five must match what the identity store holds for the lookup
            // to succeed.
            var identity = await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentityDbRequest,
                JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(sanitizerData.OriginalObject.Path,
                    sanitizerData.OriginalObject.Hash, sanitizerData.SourceStorage.Id, processingType, sanitizerData.OriginalObject.LastModified))),
                MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);
            // Any non-success RPC result, not only a missing identity, ends the remediation as
            // Failed before the sanitized copy is fetched.
            if (identity.Result != RpcResponse.ResultType.Success)
            {
                return new SanitizationResult
                {
                    RemediationResult = RemediationResult.Failed,
                    Exception = new ArgumentNullException(nameof(identity), $"ObjectIdentity cannot be found for {sanitizerData.OriginalObject.Path}")
                };
            }

            Stream sanitized;
            try
            {
                // Only DeepCdrPostActionException is turned into a Failed result here; any other
                // exception from the retriever leaves this method.
                sanitized = await sanitizedObjectRetriever.GetSanitizedCdrObject(sanitizerData, cancellationToken).ConfigureAwait(false);
            }
            catch (DeepCdrPostActionException e)
            {
                Log.Error(e, "An error has occurred during downloading sanitized object ({sanitizedObjectName}) from MetaDefender Core ({metaDefenderCoreUrl})",
                    sanitizerData.SanitizedObject.Name, sanitizerData.ScanInstanceMessage.Url);
                return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = e };
            }

            // The retrieved stream is disposed on every return from this block, including the
            // invalid-name and failed-upload paths.
            await using (sanitized.ConfigureAwait(false))
            {
                // The name is checked only after the copy has been retrieved, so an invalid name
                // still costs a download, and that stream is then disposed unused.
                if (!PathHelper.IsObjectNameValid(sanitizerData.SanitizedObject.Name))
                {
                    Log.Error("The name of the sanitized object {sanitizedObjectName} contains invalid characters", sanitizerData.SanitizedObject.Name);
                    return new SanitizationResult
                    {
                        RemediationResult = RemediationResult.Failed,
                        Exception = new SanitizationException($"The name of the sanitized object {sanitizerData.SanitizedObject.Name} contains invalid characters")
                    };
                }

                var upload = await mediator.Send(new UploadObjectCommandRequest(sanitized, sanitizerData.SanitizedObject, sanitizerData.StorageToUploadSanitizedObject,
                    sanitizerData.SanitizedObject.Path) { Account = sanitizerData.AccountToUploadSanitizedObject }, cancellationToken).ConfigureAwait(false);
                // A failed upload passes its own result and exception through unchanged (the
                // handler reports Error), unlike the other failures here, which become Failed.
                if (upload.RemediationResult != RemediationResult.Success)
                {
                    Log.Error(upload.Exception, "An error has occurred during uploading sanitized object ({sanitizedObjectName}) to the destination storage ({destinationStorage})",
                        sanitizerData.SanitizedObject.Name, sanitizerData.StorageToUploadSanitizedObject.Id);
                    return new SanitizationResult { RemediationResult = upload.RemediationResult, Exception = upload.Exception };
                }

                // The new identity is linked to the original's id from the first lookup. It uses
                // the etag, path and last-modified time of the uploaded copy, but the source
                // storage id even when the copy went to another storage.
                var created = await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(
                    ObjectIdentityDbEventType.CreateAndLinkObjectIdentityDbRequest,
                    JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(new CreateAndLinkObjectIdentityDbRequest
                    {
                        ObjectIdentityId = identity.ObjectIdentityId,
                        CreateAndLinkObjectIdentityData = new CreateAndLinkObjectIdentityData(upload.UploadObjectResult.Etag, upload.UploadObjectResult.Path,
                            sanitizerData.SourceStorage.Id, processingType, ObjectIdentityType.CdrSanitized, IdentityActionRemediationType.Sanitized,
                            upload.UploadObjectResult.LastModifiedTime)
                    }), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);

                // The uploaded copy stays in the destination storage when this step fails; nothing
                // here removes it.
                if (created.Result != RpcResponse.ResultType.Success)
                {
                    Log.Error("ObjectIdentity cannot be created for the sanitized object {sanitizedObjectName}", sanitizerData.SanitizedObject.Name);
                    return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = new SanitizationException($"ObjectIdentity cannot be created for the sanitized object {sanitizerData.SanitizedObject.Name}") };
                }

                // Action details are added only when the copy went to another storage.
                if (!sanitizerData.SourceStorage.Id.Equals(sanitizerData.StorageToUploadSanitizedObject.Id))
                {
                    // The response to this update is not checked, so the method reports Success
                    // whatever it returns.
                    await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateObjectIdentityActionsDbRequest,
                        JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(new UpdateObjectIdentityActionsDbRequest
                        {
                            ObjectIdentityId = created.ObjectIdentityId,
                            RemediationDetails = new RemediationDetails(DateTime.UtcNow, upload.UploadObjectResult.Path, IdentityActionRemediationType.General)
                        }), MessagePriority.Medium) { TenantId = null }, cancellationToken).ConfigureAwait(false);
                }

                return new SanitizationResult { RemediationResult = RemediationResult.Success };
            }
        }
    }
}
