/*
 * RPC reply listing source names as strings; Sources is nullable, so null and an empty list
 * differ.
 */
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages;

[Serializable]
public sealed class EnumerateAccountSourcesRpcResponse : RpcResponse
{
    public IEnumerable<string>? Sources { get; set; }
}
