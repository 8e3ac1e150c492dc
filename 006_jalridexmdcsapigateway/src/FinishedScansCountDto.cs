/*
 * Counts of finished scans, split into instant and scheduled runs, serialized as longs.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class FinishedScansCountDto
    {
        #region Properties
        [DataMember]
        public long Instant { get; set; }

        [DataMember]
        public long Scheduled { get; set; }
        #endregion
    }
}
