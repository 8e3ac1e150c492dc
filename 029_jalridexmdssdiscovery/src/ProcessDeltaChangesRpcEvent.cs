/*
 * RPC request to process delta changes. It carries the account credentials where the graph request
 * carries an account ID.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class ProcessDeltaChangesRpcEvent : EventBusInternalMessage
{
    public required string SubscriptionId { get; set; }
    public required string DeltaLink { get; set; }
    public required string AccountCredentials { get; set; }
    public required string SiteId { get; set; }
    public required string ListId { get; set; }
}
