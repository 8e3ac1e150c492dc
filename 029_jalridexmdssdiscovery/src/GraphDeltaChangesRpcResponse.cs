/*
 * Reply with the next delta link and the changed items. Items starts as an empty list.
 */
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class GraphDeltaChangesRpcResponse: RpcResponse
{
    public string? NewDeltaLink { get; set; }
    public IList<JsonElement> Items { get; init; } = new List<JsonElement>();
}
