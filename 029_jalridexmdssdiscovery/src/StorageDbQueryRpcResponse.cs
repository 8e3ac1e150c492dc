/*
 * Reply to a storage database query, carrying a list of JSON elements or one element.
 */
using System.Collections.Generic;
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class StorageDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }
    public JsonElement Content { get; set; }
}
