/*
 * Event-bus message carrying a required query type, plus optional credentials, account id and JSON
 * content for an account query.
 */
using System.Text.Json;
using DbQueryType = jalridex.mdss.discovery.DbQueryType;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public class AccountDbQueryEvent : EventBusInternalMessage
{
    public required DbQueryType DbQueryType { get; set; }
    public string? Credentials { get; set; }
    public string? AccountId { get; set; }

    public JsonElement? Content { get; set; }
}
