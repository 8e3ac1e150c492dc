/*
 * Storage database query event: a required query type, with optional raw JSON content, an optional
 * storage ID and an optional source.
 */
using jalridex.mdss.eventbus.common;
using System.Text.Json;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class StorageDbQueryEvent : EventBusInternalMessage
{
    public required StorageDbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
    public string? StorageId { get; set; }
    public string? Source { get; set; }
}
