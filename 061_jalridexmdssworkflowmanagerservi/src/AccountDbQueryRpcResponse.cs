using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Response for the account DB query event.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
[Serializable]
public class AccountDbQueryRpcResponse : RpcResponse
{
    /// <summary>
    /// Results stay as raw JSON so one response type serves every DbQueryType; callers deserialize
    /// them to the type they expect.
    /// </summary>
    public IEnumerable<JsonElement> ListContent { get; set; }
    public JsonElement Content { get; set; }
}
