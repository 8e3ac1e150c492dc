/*
 * Message carrying one scan id and nothing else; the type alone tells the receiver what it
 * reports.
 */
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    [DataContract]
    public sealed class ReportGeneratedEvent : EventBusInternalMessage
    {
        [DataMember(Name = nameof(ScanId))]
        public string ScanId { get; set; }
    }
}
