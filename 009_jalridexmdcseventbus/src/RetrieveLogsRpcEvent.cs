/*
 * Carries StartIndex and Count integers, both 0 when unset, plus an AuditLogFilter object from the
 * models namespace.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class RetrieveLogsRpcEvent : EventBusInternalMessage
{
    [DataMember(Name = "StartIndex")]
    public int StartIndex { get; set; }

    [DataMember(Name = "Count")] public int Count { get; set; }

    [DataMember(Name = "AuditLogFilter")]
    public AuditLogFilter AuditLogFilter { get; set; }

}
