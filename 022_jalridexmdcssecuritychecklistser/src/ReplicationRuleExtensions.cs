/*
 * Judges whether one replication rule would replicate everything at the storage's configured
 * location, logging the reason whenever it returns false.
 */
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Serilog;
using System;
using System.Linq;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class ReplicationRuleExtensions
    {
        public static bool IsReplicationRuleConfiguredCorrectly(this ReplicationRule replicationRule, AmazonS3Source amazonS3Source)
        {
            // A rule with no prefix and no tag filters replicates the whole bucket, so it covers
            // any location.
            if (HasNoReplicationPrefixFilters(replicationRule) && HasNoReplicationTagFilters(replicationRule))
            {
                return true;
            }

            // With no folder the whole bucket must be covered, which a filtered rule does not do.
            if (string.IsNullOrWhiteSpace(amazonS3Source.FolderLocation))
            {
                Log.Information("AmazonS3BucketCrossRegionReplicationHandler: Cross-region replication rule {amazonReplicaRuleId} contains some filters that are preventing all objects from the bucket ({bucket}) to be replicated",
                    replicationRule.Id,
                    amazonS3Source.BucketName);
                return false;
            }

            var sourceLogInfo = amazonS3Source.GetLogInfo();

            var replicationRulePrefix = replicationRule.Filter?.Prefix;
            // Only a plain prefix filter is compared against the folder; tag filters and
            // And-combined filters end at the false result below.
            if (!string.IsNullOrWhiteSpace(replicationRulePrefix))
            {
                // Trailing slashes are trimmed so that "logs/" and "logs" compare alike; prefix
                // "logs/" with folder "logs/app/" becomes "logs" and "logs/app", which passes.
                if (IsSubPathIncludedInPath(replicationRulePrefix.TrimEnd('/'), amazonS3Source.FolderLocation.TrimEnd('/')))
                {
                    return true;
                }

                // The rule Id is prepended so that it fills the first placeholder, ahead of the
                // source's values.
                Log.Information("AmazonS3BucketCrossRegionReplicationHandler: Cross-region replication rule {amazonReplicaRuleId} filter prefix does not include the configured location " + sourceLogInfo.Template, sourceLogInfo.DataObjects.Prepend(replicationRule.Id).ToArray());
                return false;
            }

            Log.Information("AmazonS3BucketCrossRegionReplicationHandler: Cross-region replication rule {amazonReplicaRuleId} filter contains some file tags that might prevent replication for some of the objects from location " + sourceLogInfo.Template, sourceLogInfo.DataObjects.Prepend(replicationRule.Id).ToArray());
            return false;
        }

        private static bool HasNoReplicationPrefixFilters(ReplicationRule replicationRule)
        {
            return string.IsNullOrWhiteSpace(replicationRule.Filter?.Prefix) && string.IsNullOrWhiteSpace(replicationRule.Filter?.And?.Prefix);
        }

        private static bool HasNoReplicationTagFilters(ReplicationRule replicationRule)
        {
            // The != true test treats a missing And clause or Tags list the same as an empty one.
            return string.IsNullOrWhiteSpace(replicationRule.Filter?.Tag?.Key) && replicationRule.Filter?.And?.Tags?.Any() != true;
        }

        /// <summary>
        /// True when each slash-separated component of path equals, case-insensitively, the
        /// component at the same position in subPath, so "log" does not cover "logs/app" even
        /// though the substring test passes. Because subPath contains path, it has at least as many
        /// components, so the index stays in range.
        /// </summary>
        private static bool IsSubPathIncludedInPath(string path, string subPath)
        {
            if (!subPath.Contains(path))
            {
                return false;
            }

            var pathComponents = path.Split('/');
            var subPathComponents = subPath.Split('/');

            return !pathComponents
                .Where((t, i) => !string.Equals(t, subPathComponents[i], StringComparison.OrdinalIgnoreCase))
                .Any();
        }
    }
}
