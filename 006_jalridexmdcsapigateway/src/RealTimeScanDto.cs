/*
 * Real-time scan view: the ScanDto fields plus whether real-time scanning is enabled. It has an
 * internal outcome for a missing storage or a missing real-time scan.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class RealTimeScanDto : ScanDto
    {
        internal ResultType Result { get; set; }

        [DataMember]
        public bool IsRealTimeEnabled { get; set; }

        #region Public enums
        internal enum ResultType
        {
            Success,

            FailedStorageNotFound,

            FailedRealTimeScanNotFound
        }
        #endregion
    }
}
