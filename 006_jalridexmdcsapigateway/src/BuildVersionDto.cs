/*
 * Returns a version string to the caller as a REST response.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class BuildVersionDto : RestResponse
    {
        [DataMember]
        public string? Version { get; set; }
    }
}
