/*
 * Tests whether an S3 bucket refuses plain HTTP by listing its objects, building a valid
 * pre-signed URL without TLS for each one, and requesting each URL over HTTP. The first successful
 * response means HTTP is still served, so the result is NotConfigured. If no request succeeds, the
 * result is Enabled. An empty listing cannot be tested and is thrown as a
 * SecurityChecklistItemException.
 */
using System.Net.Http;
using Amazon.Runtime;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdcs.security.checklist.service;

internal sealed class AmazonS3HttpsHandler : IAmazonS3SecurityChecklistItemHandler
{
    private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;

    public AmazonS3HttpsHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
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
            var listObjectsResponse = await _amazonS3SecurityChecklistItemHandlerService.ListAmazonS3Objects(storage, cancellationToken).ConfigureAwait(false);
            // With no object there is nothing to request, so the check ends with an exception
            // instead of a status.
            if (!listObjectsResponse.S3Objects.Any())
            {
                var message = $"{nameof(AmazonS3HttpsHandler)}: The S3 location storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) is empty";
                Log.Information($"{nameof(AmazonS3HttpsHandler)}: The S3 location storage {storageLogInfo.Template} ({storageSourceLogInfo.Template}) is empty",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
                throw new SecurityChecklistItemException(SecurityChecklistItemTitle.DisableHttpForS3Bucket, message);
            }
            // Select is lazy, so each URL is generated only when the loop reaches it. Objects
            // after the first successful request never get a URL.
            var s3ObjectPaths = listObjectsResponse.S3Objects.Select(s3Object =>
                _amazonS3SecurityChecklistItemHandlerService.GetPreSignedUrl(storage, s3Object, shouldBeValid: true, useTls: false));
            foreach (var s3ObjectPath in s3ObjectPaths)
            {
                var envelopeS3ObjectHttpResponseMessage = await _amazonS3SecurityChecklistItemHandlerService.GetS3ObjectViaHttp(s3ObjectPath, cancellationToken).ConfigureAwait(false);
                // Any 2xx status counts as HTTP being open and ends the check at once. Error
                // responses move on to the next object.
                if (envelopeS3ObjectHttpResponseMessage.IsSuccessStatusCode)
                {
                    Log.Information($"{nameof(AmazonS3HttpsHandler)}: Check Failed! Status code for URL {s3ObjectPath} was 200 OK");
                    return SecurityChecklistItemStatus.NotConfigured;
                }
            }
        }
        catch (Exception ex) when(ex is Amazon.Runtime.AmazonServiceException or HttpRequestException or TaskCanceledException)
        {
            // Unlike the other handlers, this filter also takes TaskCanceledException, so a
            // request ending that way is logged and wrapped with the disable-HTTP title.
            var message =
                $"{nameof(AmazonS3HttpsHandler)}: Failed to check if Http is disabled for location storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because {ex.Message}";
            Log.Error(ex, $"{nameof(AmazonS3HttpsHandler)}: Failed to check if Http is disabled for location storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            throw new SecurityChecklistItemException(SecurityChecklistItemTitle.DisableHttpForS3Bucket, message, ex);
        }

        // Reached only when every listed object's HTTP request returned a non-success status.
        return SecurityChecklistItemStatus.Enabled;
    }
}
