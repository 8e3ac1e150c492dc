/*
 * Bus message carrying a scan id and that scan's metadata as one string.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus
{
    [DataContract]
    public sealed class WebHookDiscoveryObjectEvent : EventBusInternalMessage
    {
        [DataMember]
        public string ScanId { get; set; }
        [DataMember]
        public string Metadata { get; set; }
    }
}
