/*
 * Links a scan to its neighbours by holding the previous and next scan ids as strings.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class ScanSequenceDto
    {
        #region Properties
        [DataMember]
        public string PreviousScanId { get; set; }

        [DataMember]
        public string NextScanId { get; set; }
        #endregion
    }
}
