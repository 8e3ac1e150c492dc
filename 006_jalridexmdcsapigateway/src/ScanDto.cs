/*
 * Serializable scan summary that ActiveScanDto and RealTimeScanDto extend. It holds identity,
 * start and stop times, the type as a string, the scanning state, and nested status counters,
 * statistics and previous/next scan ids, all on a RestResponse.
 */
using System;
using jalridex.mdcs.models;
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public class ScanDto : RestResponse
    {
        #region Properties
        [DataMember]
        public string Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime StopTime { get; set; }

        [DataMember]
        public string ScanType { get; set; }

        [DataMember]
        public ScanningState ScanningState { get; set; }

        [DataMember]
        public ScanStatusDto ScanStatusDto { get; set; }

        [DataMember]
        public ScanStatsDto ScanStatsDto { get; set; }

        /// <summary>
        /// Holds only the ids of the neighbouring scans, not the scans themselves.
        /// </summary>
        [DataMember]
        public ScanSequenceDto ScanSequenceDto { get; set; }
        #endregion
    }
}
