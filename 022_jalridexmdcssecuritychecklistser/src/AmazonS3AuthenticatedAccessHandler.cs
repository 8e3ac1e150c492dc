/*
 * Decides whether an S3 storage passes the authenticated-access-only checklist item by reading the
 * bucket's public access block settings through the shared handler service.
 * TestSecurityChecklistItem fetches the settings and turns a missing configuration into Fail.
 * Other service or HTTP failures are wrapped in a SecurityChecklistItemException. The check passes
 * only when all four blocking flags are on. For a failing configuration,
 * GetFailedPublicAccessBlockConfigurationLog builds the readable list of disabled flags that goes
 * into the log.
 */
using Amazon.Runtime;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdcs.security.checklist.service
{
    internal sealed class AmazonS3AuthenticatedAccessHandler : IAmazonS3SecurityChecklistItemHandler
    {
        private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;
        /// <summary>
        /// Error code S3 reports when a bucket has no public access block configuration at all; the
        /// catch block compares against it to tell "not configured" apart from a real failure.
        /// </summary>
        private const string NoBlockPublicAccessConfigurationErrorCode = "NoSuchPublicAccessBlockConfiguration";

        public AmazonS3AuthenticatedAccessHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
        {
            _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService;
        }

        /// <inheritdoc />
        public async Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked before any log info is built or any request is sent.
            cancellationToken.ThrowIfCancellationRequested();

            // Log info for the storage and its source is built up front so that both the failure
            // logs and the exception message can use it.
            var storageLogInfo = storage.GetLogInfo();
            var storageSourceLogInfo = storage.Source.GetLogInfo();

            GetPublicAccessBlockResponse getPublicAccessBlockResponse;
            try
            {
                getPublicAccessBlockResponse = await _amazonS3SecurityChecklistItemHandlerService.GetBucketPublicAccessBlock(storage, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex) when (ex is AmazonServiceException or HttpRequestException)
            {
                // Ordinal comparison; an HttpRequestException yields a null code through the
                // as-cast, so only a service error with exactly this code becomes a check result
                // rather than an error.
                if (string.Equals((ex as AmazonServiceException)?.ErrorCode, NoBlockPublicAccessConfigurationErrorCode))
                {
                    Log.Information($"{nameof(AmazonS3AuthenticatedAccessHandler)}: Check Failed! Public access block configuration is not enabled for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                            storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());

                    return SecurityChecklistItemStatus.Fail;
                }

                // Rendered text is used here because an exception message cannot carry structured
                // properties, unlike the log call below.
                var amazonS3SecurityChecklistItemHandlerServiceException = $"{nameof(AmazonS3AuthenticatedAccessHandler)}: Failed to get block public access settings for storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because {ex.Message}";

                // The storage template comes first and the source template second, so the data
                // objects are concatenated in that same order to line up with the placeholders.
                Log.Error(ex, $"{nameof(AmazonS3AuthenticatedAccessHandler)}: Failed to get block public access settings for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());

                // The original exception is kept as the inner exception, and the item title tells
                // callers which check failed.
                throw new SecurityChecklistItemException(SecurityChecklistItemTitle.AuthenticatedAccessOnly, amazonS3SecurityChecklistItemHandlerServiceException, ex);
            }

            // A null response or a null configuration leaves this null, which fails the check
            // below and is reported as a null configuration object.
            var publicAccessBlockConfiguration = getPublicAccessBlockResponse?.PublicAccessBlockConfiguration;
            // Every flag must be true; for example, BlockPublicAcls, BlockPublicPolicy and
            // IgnorePublicAcls on but RestrictPublicBuckets off gives Fail.
            if (publicAccessBlockConfiguration?.BlockPublicAcls == true &&
                publicAccessBlockConfiguration.BlockPublicPolicy == true &&
                publicAccessBlockConfiguration.IgnorePublicAcls == true &&
                publicAccessBlockConfiguration.RestrictPublicBuckets == true)
            {
                return SecurityChecklistItemStatus.Pass;
            }

            // The reason text from the helper is concatenated into the message template itself
            // rather than passed as a property value.
            Log.Information($"{nameof(AmazonS3AuthenticatedAccessHandler)}: Check Failed! Public access block configuration is not correctly set for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template}) because " +
                            GetFailedPublicAccessBlockConfigurationLog(publicAccessBlockConfiguration), 
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            return SecurityChecklistItemStatus.Fail;
        }

        /// <summary>
        /// Only reached when the configuration is null or at least one flag is off, so the reason
        /// list is never empty when it is joined.
        /// </summary>
        private static string GetFailedPublicAccessBlockConfigurationLog(PublicAccessBlockConfiguration publicAccessBlockConfiguration)
        {
            if (publicAccessBlockConfiguration == null)
            {
                return "Configuration object is null";
            }

            var failedReasons = new List<string>();

            if (!publicAccessBlockConfiguration.BlockPublicAcls)
            {
                failedReasons.Add("Block public Access Control Lists (ACLs)");
            }

            if (!publicAccessBlockConfiguration.BlockPublicPolicy)
            {
                failedReasons.Add("Block public policy");
            }

            if (!publicAccessBlockConfiguration.IgnorePublicAcls)
            {
                failedReasons.Add("Ignore public Access Control Lists (ACLs)");
            }

            if (!publicAccessBlockConfiguration.RestrictPublicBuckets)
            {
                failedReasons.Add("Restrict public buckets");
            }

            var failedReasonsToString = string.Join(", ", failedReasons);

            // Picks the verb to match the count: with BlockPublicPolicy and RestrictPublicBuckets
            // off the result is "Block public policy, Restrict public buckets are disabled", and
            // with one flag off it ends in "is disabled".
            var failedReasonEndingLog = failedReasons.Count > 1 ? " are disabled" : " is disabled";
            var failedValidationLog = failedReasonsToString + failedReasonEndingLog;

            return failedValidationLog;
        }
    }
}
