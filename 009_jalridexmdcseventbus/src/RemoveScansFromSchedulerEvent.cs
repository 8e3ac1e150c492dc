/*
 * Carries a sequence of ScanScheduleIds, which stays null until a sender assigns it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace jalridex.mdcs.eventbus;

[DataContract]
public sealed class RemoveScansFromSchedulerEvent : EventBusInternalMessage
{
    [DataMember(Name = "ScanScheduleIds")]
    public IEnumerable<string> ScanScheduleIds { get; set; }

}
