/*
 * Reports whether versioning is switched on for an S3 bucket, using the versioning configuration
 * fetched through the shared checklist service. Only a status equal to VersionStatus.Enabled
 * counts as Enabled. Any other status yields NotConfigured with an information log. S3 service and
 * HTTP failures are logged with the exception and rethrown as a SecurityChecklistItemException
 * tagged with the bucket-version title.
 */
using Amazon.S3;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdcs.security.checklist.service;

internal sealed class AmazonS3BucketVersionHandler : IAmazonS3SecurityChecklistItemHandler
{
    private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;

    public AmazonS3BucketVersionHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
    {
        _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService;
    }

    public async Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var storageLogInfo = storage.GetLogInfo();
        var storageSourceLogInfo = storage.Source.GetLogInfo();
        try
        {
            var getBucketVersioningResponse = await _amazonS3SecurityChecklistItemHandlerService.GetBucketVersion(storage, cancellationToken).ConfigureAwait(false);
            // A null response makes the whole expression null, which is not equal to Enabled, so
            // it is reported as NotConfigured rather than throwing.
            if (getBucketVersioningResponse?.VersioningConfig.Status == VersionStatus.Enabled)
            {
                return SecurityChecklistItemStatus.Enabled;
            }
            Log.Information($"{nameof(AmazonS3BucketVersionHandler)}: Check Failed! Versioning is turned off for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            return SecurityChecklistItemStatus.NotConfigured;
        }
        catch (Exception ex) when(ex is Amazon.Runtime.AmazonServiceException or HttpRequestException)
        {
            // Built from the rendered storage descriptions so the wrapped exception's text is
            // readable on its own, unlike the templated log entry.
            var message =
                $"{nameof(AmazonS3BucketVersionHandler)}: Failed to get versioning settings for storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because {ex.Message}";
            Log.Error(ex, $"{nameof(AmazonS3BucketVersionHandler)}: Failed to get versioning settings for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            throw new SecurityChecklistItemException(SecurityChecklistItemTitle.AmazonS3BucketVersion, message, ex);
        }
    }
}
