/*
 * Checks whether an S3 bucket has default server-side encryption by reading its encryption
 * configuration through the shared checklist service. At least one encryption rule means Enabled.
 * A null response, a null configuration or an empty rule list means NotConfigured. S3 service and
 * HTTP failures become a SecurityChecklistItemException carrying the rendered storage description
 * and the original exception.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdcs.security.checklist.service;

internal sealed class AmazonS3BucketServerSideEncryptionHandler : IAmazonS3SecurityChecklistItemHandler
{
    private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;

    public AmazonS3BucketServerSideEncryptionHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
    {
        _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService;
    }

    public async Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked once up front; after that the token is only passed on to the
        // service call.
        cancellationToken.ThrowIfCancellationRequested();
        var storageLogInfo = storage.GetLogInfo();
        var storageSourceLogInfo = storage.Source.GetLogInfo();
        try
        {
            var serverSideEncryptionResponse = await _amazonS3SecurityChecklistItemHandlerService.GetBucketServerSideEncryption(storage, cancellationToken).ConfigureAwait(false);
            // Any() yields a nullable bool here, so comparing it with true sends both null and
            // false to the NotConfigured path.
            if (serverSideEncryptionResponse?.ServerSideEncryptionConfiguration?.ServerSideEncryptionRules?.Any() == true)
            {
                return SecurityChecklistItemStatus.Enabled;
            }
            Log.Information($"{nameof(AmazonS3BucketServerSideEncryptionHandler)}: Check Failed! Server side encryption is disabled for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            return SecurityChecklistItemStatus.NotConfigured;
        }
        catch (Exception ex) when(ex is Amazon.Runtime.AmazonServiceException or HttpRequestException)
        {
            // The exception text uses the rendered storage descriptions so it reads on its own,
            // while the log call below passes the template and its values separately.
            var message =
                $"{nameof(AmazonS3BucketServerSideEncryptionHandler)}: Failed to get server side encryption settings for storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because ({ex.Message})";
            Log.Error($"{nameof(AmazonS3BucketServerSideEncryptionHandler)}: Failed to get server side encryption settings for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            throw new SecurityChecklistItemException(SecurityChecklistItemTitle.AmazonS3BucketServerSideEncryption, message, ex);
        }
    }
}
