/*
 * Decides whether an S3 storage passes the bucket access logging checklist item.
 * TestSecurityChecklistItem asks the shared handler service for the bucket's logging settings. It
 * passes when a target bucket for the logs is named and fails otherwise. Service or HTTP errors
 * are logged and rethrown as a SecurityChecklistItemException tagged with the BucketAccessLogging
 * title.
 */
using Amazon.Runtime;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.security.checklist.service
{
    internal sealed class AmazonS3BucketAccessLoggingHandler : IAmazonS3SecurityChecklistItemHandler
    {
        private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;

        public AmazonS3BucketAccessLoggingHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
        {
            _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService;
        }

        /// <inheritdoc />
        public async Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            // Stops before any request when cancellation was already requested.
            cancellationToken.ThrowIfCancellationRequested();

            var storageLogInfo = storage.GetLogInfo();
            var storageSourceLogInfo = storage.Source.GetLogInfo();

            Amazon.S3.Model.GetBucketLoggingResponse getBucketLoggingResponse;
            try
            {
                getBucketLoggingResponse = await _amazonS3SecurityChecklistItemHandlerService.GetBucketAccessLogging(storage, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex) when (ex is AmazonServiceException or HttpRequestException)
            {
                // Rendered text goes into the exception message, while the log call below keeps
                // the template and its property values separate.
                var amazonS3SecurityChecklistItemHandlerServiceException = $"{nameof(AmazonS3BucketAccessLoggingHandler)}: Failed to get access logging settings for storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because ({ex.Message})";

                // The data objects are concatenated storage first and source second, matching the
                // order of the two templates in the message.
                Log.Error(ex, $"{nameof(AmazonS3BucketAccessLoggingHandler)}: Failed to get access logging settings for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());

                throw new SecurityChecklistItemException(SecurityChecklistItemTitle.BucketAccessLogging, amazonS3SecurityChecklistItemHandlerServiceException, ex);
            }

            // Logging counts as enabled only when a non-blank target bucket name is present; a
            // null response, a null logging config or a blank name all fall through to Fail.
            if (!string.IsNullOrWhiteSpace(getBucketLoggingResponse?.BucketLoggingConfig?.TargetBucketName))
            {
                return SecurityChecklistItemStatus.Pass;
            }

            Log.Information($"{nameof(AmazonS3BucketAccessLoggingHandler)}: Check Failed! Access logging is not enabled for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            return SecurityChecklistItemStatus.Fail;
        }
    }
}
