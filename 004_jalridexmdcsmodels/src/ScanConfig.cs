/*
 * Top-level scan settings: new-file, post-action and real-time configs, a core pool id, and scan
 * schedules. The constructor creates everything except CorePoolId, so a fresh config has an empty,
 * non-null schedule list.
 */
using System.Collections.Generic;
using MongoDB.Bson;
using MongoDB.Bson.Serialization.Attributes;

namespace jalridex.mdcs.models
{
    public sealed class ScanConfig
    {
        public ScanConfig()
        {
            NewFilesScanConfig = new NewFilesScanConfig { };
            PostActionsScanConfig = new PostActionsScanConfig();
            RealTimeScanConfig = new RealTimeScanConfig();
            ScanSchedules = new List<ScanSchedule>();
        }

        public NewFilesScanConfig NewFilesScanConfig { get; set; }
        public PostActionsScanConfig PostActionsScanConfig { get; set; }
        public RealTimeScanConfig RealTimeScanConfig { get; set; }

        /// <summary>
        /// Handled as a string in code but stored as a MongoDB ObjectId. Any non-null value must
        /// therefore be a valid 24-hex-digit id for serialization to succeed.
        /// </summary>
        [BsonRepresentation(BsonType.ObjectId)]
        public string CorePoolId { get; set; }

        public IList<ScanSchedule> ScanSchedules { get; set; }
    }
}
