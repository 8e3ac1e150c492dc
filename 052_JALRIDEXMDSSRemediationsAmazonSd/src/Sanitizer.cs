/*
 * Uploads the sanitized copy of an object and records it in the object-identity store. Sanitize
 * first looks up the original object's identity by RPC, then fetches the sanitized stream from
 * ISanitizedObjectRetriever and checks its name. It then uploads the stream through MediatR and
 * creates a Clean/Sanitized identity linked to the original's. When the destination storage
 * differs from the source, it also records a General remediation action on the new identity. Most
 * failures come back as a SanitizationResult carrying an exception instead of being thrown, and
 * the stream is disposed on every path once it may have been opened.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.amazonsdk.service;

internal sealed class Sanitizer : ISanitizer
{
    private readonly IMediator _mediator;

    private readonly IEventBusService _eventBusService;

    private readonly ISanitizedObjectRetriever _sanitizedObjectRetriever;

    public Sanitizer(IMediator mediator, IEventBusService eventBusService, ISanitizedObjectRetriever sanitizedObjectRetriever)
    {
        // All three dependencies are required; a null argument fails at construction rather than
        // during Sanitize.
        _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _sanitizedObjectRetriever = sanitizedObjectRetriever ?? throw new ArgumentNullException(nameof(sanitizedObjectRetriever));
    }

    public async Task<SanitizationResult> Sanitize(SanitizerData sanitizerData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The same processing type is used for the identity lookup and for the new identity, so
        // both records agree on it.
        var processingType = sanitizerData.Scan.GetProcessingType();

        var objectIdentityDbEventRpcResponse = await GetObjectIdentityInfo(sanitizerData, processingType, cancellationToken).ConfigureAwait(false);
        // Without the original's identity there is nothing to link the sanitized copy to, so the
        // method stops before downloading anything.
        if (objectIdentityDbEventRpcResponse.Result != RpcResponse.ResultType.Success)
        {
            var exception = new ArgumentNullException(nameof(objectIdentityDbEventRpcResponse), $"ObjectIdentity cannot be found for {sanitizerData.OriginalObject.Path}");
            return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = exception };
        }

        // Starting from Stream.Null lets the finally block dispose unconditionally, even when
        // retrieval throws before a real stream is assigned.
        Stream sanitizedCdrObject = Stream.Null;

        try
        {
            // Only DeepCdrPostActionException is turned into a Failed result; any other exception
            // propagates after the finally block disposes the stream.
            try
            {
                sanitizedCdrObject = await _sanitizedObjectRetriever.GetSanitizedCdrObject(sanitizerData, cancellationToken).ConfigureAwait(false);
            }
            catch (DeepCdrPostActionException e)
            {
                Serilog.Log.Error(e, "An error has occurred during downloading sanitized object ({sanitizedObjectName}) from MetaDefender Core ({metaDefenderCoreUrl})", sanitizerData.SanitizedObject.Name, sanitizerData.ScanInstanceMessage.Url);
                return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = e };
            }

            // The name check runs after the download and inside the try, so the downloaded stream
            // is still disposed when the name is rejected.
            if (!PathHelper.IsObjectNameValid(sanitizerData.SanitizedObject.Name))
            {
                Serilog.Log.Error("The name of the sanitized object {sanitizedObjectName} contains invalid characters", sanitizerData.SanitizedObject.Name);
                return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = new SanitizationException($"The name of the sanitized object {sanitizerData.SanitizedObject.Name} contains invalid characters") };
            }

            // Account is set both inside the AmazonSdkStorageMessage and on the request itself,
            // and the source storage is passed alongside the upload target.
            var uploadObjectResponse = await _mediator
                .Send(new UploadObjectCommandRequest(sanitizedCdrObject, sanitizerData.SanitizedObject, AmazonSdkStorageMessage.From(sanitizerData.StorageToUploadSanitizedObject, sanitizerData.AccountToUploadSanitizedObject), sanitizerData.SanitizedObject.Path, sanitizerData.SourceStorage) { Account = sanitizerData.AccountToUploadSanitizedObject }, cancellationToken)
                .ConfigureAwait(false);

            // A non-successful upload result is passed through unchanged rather than forced to
            // Failed; it is logged only when it carries an exception.
            if (uploadObjectResponse.RemediationResult != RemediationResult.Successful)
            {
                if (uploadObjectResponse.Exception != null)
                {
                    Serilog.Log.Error(uploadObjectResponse.Exception, "An error has occurred during uploading sanitized object ({sanitizedObjectName}) to the destination storage ({destinationStorage})", sanitizerData.SanitizedObject.Name, sanitizerData.StorageToUploadSanitizedObject.Id);
                }

                return new SanitizationResult { RemediationResult = uploadObjectResponse.RemediationResult, Exception = uploadObjectResponse.Exception };
            }

            // Relies on a successful upload carrying UploadObjectResult. The new identity is
            // linked to the original's ObjectIdentityId, using the uploaded Etag, path and
            // last-modified time, typed Clean with action Sanitized.
            var createAndLinkObjectIdentityDbEventRpcResponse = await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.Create, JsonParser<CreateAndLinkObjectIdentityDbRequest>.Serialize(new CreateAndLinkObjectIdentityDbRequest(
                objectIdentityDbEventRpcResponse.ObjectIdentityId,
                new CreateAndLinkObjectIdentityData(
                    uploadObjectResponse.UploadObjectResult!.Etag,
                    uploadObjectResponse.UploadObjectResult.Path,
                    sanitizerData.SourceStorage.Id,
                    processingType,
                    ObjectIdentityType.Clean,
                    IdentityActionRemediationType.Sanitized,
                    uploadObjectResponse.UploadObjectResult.LastModifiedTime)))), cancellationToken).ConfigureAwait(false);

            // On failure the uploaded object is not removed by this method; only a Failed result
            // is returned.
            if (createAndLinkObjectIdentityDbEventRpcResponse.Result != RpcResponse.ResultType.Success)
            {
                Serilog.Log.Error("ObjectIdentity cannot be created for the sanitized object {sanitizedObjectName}", sanitizerData.SanitizedObject.Name);
                return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = new SanitizationException($"ObjectIdentity cannot be created for the sanitized object {sanitizerData.SanitizedObject.Name}") };
            }

            // The reply to the UpdateActions RPC is not inspected, so its outcome does not change
            // the Successful result.
            if (!IsUploadedToTheSameStorage(sanitizerData))
            {
                await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.UpdateActions, JsonParser<UpdateObjectIdentityActionsDbRequest>.Serialize(new UpdateObjectIdentityActionsDbRequest(createAndLinkObjectIdentityDbEventRpcResponse.ObjectIdentityId,
                    new RemediationDetails(DateTime.UtcNow, uploadObjectResponse.UploadObjectResult!.Path, IdentityActionRemediationType.General)))), cancellationToken).ConfigureAwait(false);
            }

            return new SanitizationResult { RemediationResult = RemediationResult.Successful };
        }
        finally
        {
            // Runs on every path after the identity lookup, including early returns and propagated
            // exceptions.
            await sanitizedCdrObject.DisposeAsync().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Compares only storage Ids; e.g. source and destination both with Id s1 count as the same
    /// storage, so the UpdateActions step is skipped.
    /// </summary>
    private static bool IsUploadedToTheSameStorage(SanitizerData sanitizerData) => sanitizerData.SourceStorage.Id.Equals(sanitizerData.StorageToUploadSanitizedObject.Id);

    /// <summary>
    /// Queries by the original object's path, hash, source storage Id, processing type and
    /// last-modified time.
    /// </summary>
    private async Task<ObjectIdentityDbEventRpcResponse> GetObjectIdentityInfo(SanitizerData sanitizerData, ProcessingType processingType, CancellationToken cancellationToken) =>
        await _eventBusService.PublishRpc<ObjectIdentityDbEventRpcResponse>(new ObjectIdentityDbRpcEvent(ObjectIdentityDbEventType.GetObjectIdentity, JsonParser<GetObjectIdentityDbRequest>.Serialize(new GetObjectIdentityDbRequest(new ObjectIdentityQueryData(sanitizerData.OriginalObject.Path,
            sanitizerData.OriginalObject.Hash, sanitizerData.SourceStorage.Id, processingType, sanitizerData.OriginalObject.LastModified)))), cancellationToken).ConfigureAwait(false);
}
