/*
 * Request and reply pair for fetching scan instances: the event carries a required filter whose
 * only member is an optional scan pool ID, and the reply returns a sequence of ScanInstanceDto.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
internal sealed class GetMultipleScanInstancesEvent : EventBusInternalMessage
{
    public required MultipleScanInstancesFilter MultipleScanInstancesFilter { get; set; }
}

[Serializable]
internal sealed class MultipleScanInstancesFilter
{
    public string? ScanPoolId { get; set; }
}

[Serializable]
internal sealed class GetMultipleScanInstancesRpcResponse : RpcResponse
{
    public IEnumerable<ScanInstanceDto> ScanInstances { get; set; }
}
