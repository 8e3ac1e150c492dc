/*
 * RPC reply with the listed units as raw JSON elements, which leaves their shape to the reader;
 * the collection may be null, which is distinct from empty.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
public sealed class EnumerateAccountAvailableStorageUnitsRpcResponse : RpcResponse
{
    public IEnumerable<JsonElement>? ContentCollection { get; set; }
}
