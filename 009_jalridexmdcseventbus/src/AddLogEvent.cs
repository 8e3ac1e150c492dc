/*
 * Carries a single AuditLog entry across the event bus as a serializable message.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class AddLogEvent : EventBusInternalMessage
{
    [DataMember(Name = "LogEntry")]
    public AuditLog LogEntry { get; set; }

}
