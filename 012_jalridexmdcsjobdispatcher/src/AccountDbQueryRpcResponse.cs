/*
 * RPC response holding query results as an optional JSON list or one JSON element.
 */
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class AccountDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }
    public JsonElement Content { get; set; }
}
