/*
 * Response giving the next scheduled scan as a ScanScheduleDto and the number of scheduled scans,
 * alongside the base key and message.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ScheduledScanInfoDto : RestResponse
    {
        #region Properties
        [DataMember]
        public ScanScheduleDto NextScheduledScan { get; set; }

        [DataMember]
        public int ScheduledScansCount { get; set; }
        #endregion
    }
}
