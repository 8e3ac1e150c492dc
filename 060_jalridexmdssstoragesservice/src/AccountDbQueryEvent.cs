/*
 * Event-bus message requesting a database query: only DbQueryType must be set, while the JSON
 * Content, AccountId and Credentials may each stay null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public class AccountDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
    public string? AccountId { get; set; }
    public string? Credentials { get; set; }
}
