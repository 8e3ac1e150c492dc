/*
 * Turns a scanned object's sanitized output into a stored clean copy. It first looks up the
 * original object's identity. It then downloads the sanitized stream, checks the sanitized name,
 * uploads it through a mediator command, and creates a Clean identity linked to the original.
 * Expected failures come back as a Failed SanitizationResult that carries the exception rather
 * than being thrown. Exceptions from the RPCs or the mediator are not caught here.
 */
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.eventbus.common;
using Serilog;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// Fetches the engine's sanitized copy of an object and uploads it to the target share under the
/// sanitized object's path, then records it as a clean identity linked to the original's.
/// </summary>
internal sealed class Sanitizer(IMediator mediator, IEventBusService eventBusService, ISanitizedObjectRetriever sanitizedObjectRetriever) : ISanitizer
{
    public async Task<SanitizationResult> Sanitize(SanitizerData sanitizerData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The original's identity, which the clean copy is linked to, is looked up before anything is downloaded.
        var processingType = sanitizerData.Scan.GetProcessingType();
        // The query key is path, hash, source storage id, processing type and last-modified time.
        // The same processing type is reused later when the clean identity is created.
        var original = await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentity,
            JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(sanitizerData.OriginalObject.Path,
                sanitizerData.OriginalObject.Hash, sanitizerData.SourceStorage.Id, processingType, sanitizerData.OriginalObject.LastModified)))), cancellationToken).ConfigureAwait(false);
        if (original.Result != RpcResponse.ResultType.Success)
        {
            // Any result other than Success stops the work before the download, so no sanitized
            // object is fetched for an object whose identity is missing.
            return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = new ArgumentNullException(nameof(original), "Object identity missing for " + sanitizerData.OriginalObject.Path) };
        }

        Stream sanitizedObject;
        try
        {
            // Only DeepCdrPostActionException is turned into a result; any other exception from
            // the retriever reaches the caller.
            sanitizedObject = await sanitizedObjectRetriever.GetSanitizedCdrObject(sanitizerData, cancellationToken).ConfigureAwait(false);
        }
        catch (DeepCdrPostActionException e)
        {
            Log.Error(e, "Downloading the sanitized object {sanitizedObjectName} from {url} failed", sanitizerData.SanitizedObject.Name, sanitizerData.ScanInstanceMessage.Url);
            return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = e };
        }

        // The stream is disposed on every exit from this block, including the early returns for an
        // invalid name or a failed upload.
        await using (sanitizedObject.ConfigureAwait(false))
        {
            // The name is checked only after the download, so an invalid name still costs a
            // download.
            if (!PathHelper.IsObjectNameValid(sanitizerData.SanitizedObject.Name))
            {
                return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = new SanitizationException($"The name of the sanitized object {sanitizerData.SanitizedObject.Name} contains invalid characters") };
            }

            // The upload goes to the target storage and account, which may differ from the source.
            // The source storage is still passed along with the request.
            var upload = await mediator.Send(new UploadObjectCommandRequest(sanitizedObject, sanitizerData.SanitizedObject,
                    SmbStorageMessage.From(sanitizerData.StorageToUploadSanitizedObject, sanitizerData.AccountToUploadSanitizedObject),
                    sanitizerData.SanitizedObject.Path, sanitizerData.SourceStorage) { Account = sanitizerData.AccountToUploadSanitizedObject }, cancellationToken)
                .ConfigureAwait(false);
            if (upload.RemediationResult != RemediationResult.Success)
            {
                // The upload's own result is passed through, so it is not always Failed.
                return new SanitizationResult { RemediationResult = upload.RemediationResult, Exception = upload.Exception };
            }

            // UploadObjectResult is dereferenced only after a successful upload. The clean
            // identity is linked to the original's id and uses the uploaded object's etag, path
            // and last-modified time.
            var sanitized = await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.Create,
                JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(new CreateAndLinkObjectIdentityDbRequest(original.ObjectIdentityId,
                    new CreateAndLinkObjectIdentityData(upload.UploadObjectResult!.Etag, upload.UploadObjectResult.Path, sanitizerData.SourceStorage.Id, processingType,
                        ObjectIdentityType.Clean, IdentityActionRemediationType.Sanitized, upload.UploadObjectResult.LastModifiedTime)))), cancellationToken).ConfigureAwait(false);
            // At this point the object is already uploaded, so a Failed result here means the copy
            // exists without an identity.
            if (sanitized.Result != RpcResponse.ResultType.Success)
            {
                Log.Error("ObjectIdentity cannot be created for the sanitized object {sanitizedObjectName}", sanitizerData.SanitizedObject.Name);
                return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = new SanitizationException($"ObjectIdentity cannot be created for the sanitized object {sanitizerData.SanitizedObject.Name}") };
            }
            // When the copy was written to a storage other than the source, the new identity also
            // gets a General remediation entry with the current UTC time and the upload path.
            if (!sanitizerData.SourceStorage.Id.Equals(sanitizerData.StorageToUploadSanitizedObject.Id))
            {
                await eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateActions, JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(
                    new UpdateObjectIdentityActionsDbRequest(sanitized.ObjectIdentityId, new RemediationDetails(DateTime.UtcNow, upload.UploadObjectResult.Path, IdentityActionRemediationType.General)))), cancellationToken).ConfigureAwait(false);
            }

            return new SanitizationResult { RemediationResult = RemediationResult.Success };
        }
    }
}
