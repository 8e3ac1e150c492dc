/*
 * RPC reply holding the enumerated content as JSON elements; it may be null, which differs from
 * empty.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class EnumerateStorageContentRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
}
