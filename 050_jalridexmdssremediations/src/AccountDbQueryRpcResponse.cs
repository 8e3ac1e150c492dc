/*
 * Reply to an account database query with a JSON list and a single JSON element; an unset Content
 * is a default JsonElement whose ValueKind is Undefined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class AccountDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement> ListContent { get; set; }
    public JsonElement Content { get; set; }
}
