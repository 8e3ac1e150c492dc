/*
 * Adds an Id to the inherited scan schedule fields for an update request.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class UpdateScanScheduleParameters : ScanScheduleParameters
    {
        [DataMember]
        public string? Id { get; set; }
    }
}
