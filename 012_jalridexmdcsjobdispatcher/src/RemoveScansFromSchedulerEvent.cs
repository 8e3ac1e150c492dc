/*
 * Event carrying the required IDs of the scan schedules to remove, paired with an RpcResponse
 * subtype that declares no members.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class RemoveScansFromSchedulerEvent : EventBusInternalMessage
{
    public required IEnumerable<string> ScanScheduleIds { get; set; }
}

[Serializable]
public sealed class RemoveScansFromSchedulerRpcResponse : RpcResponse
{

}
