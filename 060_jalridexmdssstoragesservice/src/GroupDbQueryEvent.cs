/*
 * Bus message requesting a group database query: DbQueryType is required, and the JSON Content is
 * optional and may be null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class GroupDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }

    public JsonElement? Content { get; set; }
}
