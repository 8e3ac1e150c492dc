/*
 * Reply carrying raw JSON as a list, a single element or both, plus a simple long Count holder.
 */
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class StorageDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }
    /// <summary>
    /// A non-nullable JsonElement; when unset its ValueKind is Undefined.
    /// </summary>
    public JsonElement Content { get; set; }
}

[Serializable]
public sealed class CountResult
{
    public long Count { get; set; }
}
