/*
 * Event-bus message naming a storage and a scan by id, along with an integer discovery finished
 * state.
 */
using jalridex.mdcs.job.dispatcher;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class DiscoveryCompletedEvent : EventBusInternalMessage
{
    public required string StorageId { get; set; }
    public required string ScanId { get; set; }
    public required int DiscoveryFinishedState { get; set; }
}
