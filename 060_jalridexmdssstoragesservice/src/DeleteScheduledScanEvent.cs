/*
 * Internal bus message holding a required sequence of scheduled scan ids that starts empty.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
internal sealed class DeleteScheduledScanEvent : EventBusInternalMessage
{
    public required IEnumerable<string> ScheduledScanIds { get; set; } = [];
}
