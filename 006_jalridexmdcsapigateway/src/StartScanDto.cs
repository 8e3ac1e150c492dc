/*
 * Response to starting a scan. It holds the scan id plus an internal Success or Error outcome,
 * which hides the base one and is not serialized.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class StartScanDto : RestResponse
    {
        #region Properties
        internal ResultType Result { get; init; }

        [DataMember]
        public string ScanId{ get; set; }
        #endregion

        #region Public enums
        internal enum ResultType
        {
            Success,

            Error
        }
        #endregion
    }
}
