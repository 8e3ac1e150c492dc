/*
 * Carries one AuditLog entry as a bus message. Its DataMember name comes from nameof, so it always
 * matches the property name.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus
{
    [DataContract]
    public sealed class AddLogEvent : EventBusInternalMessage
    {
        [DataMember(Name = nameof(LogEntry))]
        public AuditLog LogEntry { get; set; }
    }
}
