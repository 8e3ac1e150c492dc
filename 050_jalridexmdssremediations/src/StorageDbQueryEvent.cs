/*
 * Request message for a storage database query: the required query type picks the operation, and
 * the optional JSON content carries its parameters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class StorageDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
}
