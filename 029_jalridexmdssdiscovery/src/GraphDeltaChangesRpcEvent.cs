/*
 * RPC request for graph delta changes, identified by subscription, delta link, account ID, site
 * and list.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class GraphDeltaChangesRpcEvent : EventBusInternalMessage
{
    public required string SubscriptionId { get; set; }
    public required string DeltaLink { get; set; }
    public required string AccountId { get; set; }
    public required string SiteId { get; set; }
    public required string ListId { get; set; }
}
