/*
 * Request body for creating a scan: the target storage's id and the scan's name.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class AddScanParameters
    {
        [DataMember]
        public string StorageId { get; set; }

        [DataMember]
        public string Name { get; set; }
    }
}
