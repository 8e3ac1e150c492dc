/*
 * Event bus request asking for a single workflow selected by a filter.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service
{
    [Serializable]
    public sealed class GetSingleWorkflowRpcEvent : EventBusInternalMessage
    {
        public required SingleWorkflowFilter SingleWorkflowFilter { get; set; }
    }
}
