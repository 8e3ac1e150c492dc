/*
 * Bus message requesting a storage database query: DbQueryType is required, while the JSON
 * Content, StorageId and Source are optional and may be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class StorageDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
    public string? StorageId { get; set; }
    public string? Source { get; set; }
}
