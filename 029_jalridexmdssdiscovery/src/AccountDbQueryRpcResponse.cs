/*
 * Reply to an account database query, carrying a list of JSON elements or one JSON element;
 * Content stays default(JsonElement) when unset.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class AccountDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }
    public JsonElement Content { get; set; }
}
