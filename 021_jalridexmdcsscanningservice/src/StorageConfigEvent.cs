/*
 * Carries storage database queries over the bus. The request holds a query type and optional JSON
 * content, and the response returns either a single JSON element or a list of them.
 */
using jalridex.mdss.remediations;
using jalridex.mdss.eventbus.common;
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.scanning.service;

#region eventbus messages

#region Results SerializationBinders

[Serializable]
public sealed class StorageDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }

    public System.Text.Json.JsonElement? Content { get; set; }
}

#endregion

#region RpcResponse SerializationBinders

[Serializable]
public sealed class StorageDbQueryRpcResponse : RpcResponse
{
    public IEnumerable<System.Text.Json.JsonElement> ListContent { get; set; }

    public System.Text.Json.JsonElement Content { get; set; }
}

#endregion

#endregion
