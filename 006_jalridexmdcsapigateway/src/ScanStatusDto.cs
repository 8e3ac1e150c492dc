/*
 * Per-scan file counters: pending, allowed, blocked, failed and processed files plus a total, each
 * a serialized long. The class does not enforce that the parts add up to TotalFilesCount.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ScanStatusDto
    {
        #region Properties
        [DataMember]
        public long PendingFilesCount { get; set; }
        
        [DataMember]
        public long AllowedFilesCount { get; set; }

        [DataMember]
        public long BlockedFilesCount { get; set; }

        [DataMember]
        public long TotalFilesCount { get; set; }
        
        [DataMember]
        public long ProcessingFailedCount { get ; set; }

        [DataMember]
        public long ProcessedFilesCount { get ; set; }
        #endregion
    }
}
