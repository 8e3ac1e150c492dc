/*
 * Decides whether an S3 storage passes the bucket replication checklist item by reading the
 * bucket's replication configuration through the shared handler service. After the fetch, the
 * rules are checked in three stages. No rules means Fail, and all rules disabled means Fail.
 * Otherwise the first enabled rule that ReplicationRuleExtensions judges to cover the storage's
 * source location makes the check pass. Each failing stage logs its own reason, so the log shows
 * which stage failed. Service or HTTP errors are logged and rethrown as a
 * SecurityChecklistItemException tagged BucketReplication.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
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
    internal sealed class AmazonS3BucketCrossRegionReplicationHandler : IAmazonS3SecurityChecklistItemHandler
    {
        private readonly IAmazonS3SecurityChecklistItemHandlerService _amazonS3SecurityChecklistItemHandlerService;

        public AmazonS3BucketCrossRegionReplicationHandler(IAmazonS3SecurityChecklistItemHandlerService amazonS3SecurityChecklistItemHandlerService)
        {
            _amazonS3SecurityChecklistItemHandlerService = amazonS3SecurityChecklistItemHandlerService;
        }

        /// <inheritdoc />
        public async Task<SecurityChecklistItemStatus> TestSecurityChecklistItem(AmazonS3Storage storage, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var storageLogInfo = storage.GetLogInfo();
            var storageSourceLogInfo = storage.Source.GetLogInfo();

            GetBucketReplicationResponse getBucketReplicationResponse;
            try
            {
                getBucketReplicationResponse = await _amazonS3SecurityChecklistItemHandlerService.GetBucketReplication(storage, cancellationToken)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (Exception ex) when (ex is AmazonServiceException or HttpRequestException)
            {
                // The exception message uses rendered text, while the log call below keeps the
                // template and the values apart.
                var amazonS3SecurityChecklistItemHandlerServiceException = $"{nameof(AmazonS3BucketCrossRegionReplicationHandler)}: Failed to get cross-region replication settings for storage {storageLogInfo.GetRenderedMessage()} ({storageSourceLogInfo.GetRenderedMessage()}) because {ex.Message}";

                Log.Error(ex, $"{nameof(AmazonS3BucketCrossRegionReplicationHandler)}: Failed to get cross-region replication settings for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());

                throw new SecurityChecklistItemException(SecurityChecklistItemTitle.BucketReplication, amazonS3SecurityChecklistItemHandlerServiceException, ex);
            }

            // A null response or configuration yields null rules, which are handled the same way
            // as an empty list.
            var allRules = getBucketReplicationResponse?.Configuration?.Rules;
            if (allRules == null  || !allRules.Any())
            {
                Log.Information($"{nameof(AmazonS3BucketCrossRegionReplicationHandler)}: Check Failed! Cross-region replication is turned off for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
                return SecurityChecklistItemStatus.Fail;
            }

            // Runs only on a non-empty list, so All cannot be true without any rules here.
            if (allRules.All(r => r.Status == ReplicationRuleStatus.Disabled))
            {
                Log.Information($"{nameof(AmazonS3BucketCrossRegionReplicationHandler)}: Check Failed! All Cross-region replication rules are disabled for storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
                return SecurityChecklistItemStatus.Fail;
            }

            // Find returns the first match or null; a rule counts only if it is enabled and its
            // filters cover the source, e.g. an enabled rule with prefix "logs/" covers a source
            // folder "logs/app/".
            var replicationRule = allRules.Find(r => r.Status == ReplicationRuleStatus.Enabled && r.IsReplicationRuleConfiguredCorrectly(storage.Source));
            if (replicationRule != null)
            {
                // The matching rule's Id is put into the message text rather than passed as a
                // property.
                Log.Information($"{nameof(AmazonS3BucketCrossRegionReplicationHandler)}: Check Passed! Cross-region replication check passed for " +
                                $"storage {storageLogInfo.Template} ({storageSourceLogInfo.Template}) because " +
                                $"replication rule with ID {replicationRule.Id} is configured correctly",
                    storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
                return SecurityChecklistItemStatus.Pass;
            }

            // Reached when at least one rule is enabled but no enabled rule covers the source
            // location; IsReplicationRuleConfiguredCorrectly has already logged why each enabled
            // rule was rejected.
            Log.Information($"{nameof(AmazonS3BucketCrossRegionReplicationHandler)}: Check Failed! Cross-region replication rules are not compliant for " +
                            $"storage {storageLogInfo.Template} ({storageSourceLogInfo.Template})",
                storageLogInfo.DataObjects.Concat(storageSourceLogInfo.DataObjects).ToArray());
            return SecurityChecklistItemStatus.Fail;
        }
    }
}
