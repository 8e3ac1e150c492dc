/*
 * Holds the result of an account read query. Enumeration fills ListContent, the id lookup and the
 * count fill Content, and error responses leave both unset.
 */
using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class AccountDbQueryCommandResponse : HandlerResponse
{
    // GET ALL
    public IEnumerable<JsonElement>? ListContent { get; set; }

    // GET and GET COUNT
    public JsonElement? Content { get; set; }
}
