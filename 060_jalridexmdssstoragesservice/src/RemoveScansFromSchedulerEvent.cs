/*
 * Internal bus message carrying a required sequence of scan schedule ids.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
internal sealed class RemoveScansFromSchedulerEvent : EventBusInternalMessage
{
    public required IEnumerable<string> ScanScheduleIds { get; set; }
}
