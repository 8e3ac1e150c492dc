/*
 * Cached counts and sizes for one scan, grouped by processing state and scan result, stored in
 * MongoDB and tied to the scan through ScanId. HasData reports whether the cache is fully
 * populated.
 */
using System.Linq;
using System.Reflection;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class ScanCache
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        [BsonIgnoreIfDefault]
        public string Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string ScanId { get; init; }

        public long? ProcessingStateInProgressFilesCount { get; init; }
        public long? ProcessingStateInProgressFilesSize { get; set; }
        public long? ProcessingStateFailedCount { get; init; }
        public long? ProcessingStateFailedSize { get; set; }
        public long? ProcessingStateCanceledCount { get; set; }
        public long? ProcessingStateCanceledSize { get; set; }
        public long? ProcessingStateAvailableCount { get; init; }
        public long? ProcessingStateAvailableSize { get; init; }
        public long? ScanResultProcessInfoAllowedFilesCount { get; init; }
        public long? ScanResultProcessInfoBlockedFilesCount { get; init; }
        public long? ScanResultProcessInfoProcessedFilesCount { get; init; }
        public long? ScanResultDlpFilesCount { get; set; }
        public long? ScanResultVulnerabilityInfoFilesCount { get; set; }
        public long? TotalFilesCount { get; init; }
        public long? TotalFilesSize { get; set; }
    }

    public static class ScanCacheExtensions
    {
        /// <summary>
        /// Reads each public instance property by reflection, Id and ScanId included, and returns
        /// true only when none is null. A single missing value, such as a null TotalFilesSize,
        /// makes it false, and so does a cache not yet saved, whose Id is null.
        /// </summary>
        public static bool HasData(this ScanCache scanCache) => scanCache
            .GetType()
            .GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .ToList()
            .All(o => o.GetValue(scanCache, null) != null);
    }
}
