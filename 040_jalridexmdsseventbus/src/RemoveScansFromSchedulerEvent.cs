/*
 * Carries many scan schedule ids in one message. The IEnumerable is enumerated when serialized,
 * and a null collection stays distinct from an empty one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.eventbus;

[DataContract]
public sealed class RemoveScansFromSchedulerEvent : EventBusInternalMessage
{
    [DataMember(Name = nameof(ScanScheduleIds))]
    public IEnumerable<string> ScanScheduleIds { get; set; }
}
