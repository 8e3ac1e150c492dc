using MediatR;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdss.remediations.smb.service;

/// <summary>
/// Fetches the engine's sanitized copy of an object and uploads it to the target share under the
/// sanitized object's path.
/// </summary>
internal sealed class Sanitizer(IMediator mediator, ISanitizedObjectRetriever sanitizedObjectRetriever) : ISanitizer
{
    public async Task<SanitizationResult> Sanitize(SanitizerData sanitizerData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        Stream sanitizedObject;
        try
        {
            sanitizedObject = await sanitizedObjectRetriever.GetSanitizedCdrObject(sanitizerData, cancellationToken).ConfigureAwait(false);
        }
        catch (DeepCdrPostActionException e)
        {
            Log.Error(e, "Downloading the sanitized object {sanitizedObjectName} from {url} failed", sanitizerData.SanitizedObject.Name, sanitizerData.ScanInstanceMessage.Url);
            return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = e };
        }

        await using (sanitizedObject.ConfigureAwait(false))
        {
            if (!PathHelper.IsObjectNameValid(sanitizerData.SanitizedObject.Name))
            {
                return new SanitizationResult { RemediationResult = RemediationResult.Failed, Exception = new SanitizationException($"The name of the sanitized object {sanitizerData.SanitizedObject.Name} contains invalid characters") };
            }

            var upload = await mediator.Send(new UploadObjectCommandRequest(sanitizedObject, sanitizerData.SanitizedObject,
                    SmbStorageMessage.From(sanitizerData.StorageToUploadSanitizedObject, sanitizerData.AccountToUploadSanitizedObject),
                    sanitizerData.SanitizedObject.Path, sanitizerData.SourceStorage) { Account = sanitizerData.AccountToUploadSanitizedObject }, cancellationToken)
                .ConfigureAwait(false);
            return new SanitizationResult { RemediationResult = upload.RemediationResult, Exception = upload.Exception };
        }
    }
}
