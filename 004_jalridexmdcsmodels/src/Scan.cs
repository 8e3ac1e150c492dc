/*
 * A scan run stored in MongoDB. It links a storage, a schedule and a user through strings stored
 * as ObjectIds, and tracks discovery and scanning state, start and stop times, and statistics.
 */
using System;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class Scan
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string Id { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string StorageId { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string ScanScheduleId { get; set; }

        public string Name { get; set; }

        [BsonRepresentation(BsonType.ObjectId)]
        public string UserId { get; set; }

        public DiscoveryState DiscoveryState { get; set; }
        public ScanningState ScanningState { get; set; }
        public ScanType ScanType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime StopTime { get; set; }
        public string ExecutionId { get; set; }
        public ScanStats ScanStats { get; set; } = new();

        /// <summary>
        /// Builds an unsaved new-files scan that starts now in UTC with both states NotStarted. Id,
        /// Name, UserId, ScanScheduleId and ExecutionId stay null, and StopTime keeps DateTime's
        /// default.
        /// </summary>
        public static Scan CreateRealTimeScan(string storageId) => new Scan
        {
            DiscoveryState = DiscoveryState.NotStarted,
            ScanningState = ScanningState.NotStarted,
            StorageId = storageId,
            ScanType = ScanType.NewFiles,
            StartTime = DateTime.UtcNow,
        };
    }
}
