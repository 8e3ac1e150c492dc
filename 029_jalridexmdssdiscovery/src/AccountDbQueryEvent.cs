/*
 * Message sent to run an account database query, with the query type and optional JSON content.
 */
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class AccountDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
}
