/*
 * Request and reply types for fetching one scan instance over the event bus. The request wraps an
 * id filter, and the reply may carry no instance.
 */
using System.ComponentModel.DataAnnotations;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    [System.Serializable]
    public sealed class GetSingleScanInstanceRpcEvent : EventBusInternalMessage
    {
        public required SingleScanInstanceFilter SingleScanInstanceFilter { get; set; }
    }

    [System.Serializable]
    public sealed class GetSingleScanInstanceResponse : RpcResponse
    {
        public ScanInstanceDto? ScanInstance { get; set; }
    }
}
