/*
 * Storage query result: single items and counts come back in Content, enumerations fill
 * ListContent, and failures leave both null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class GetStoragesQueryResponse : mdcs.common.HandlerResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }
    public JsonElement? Content { get; set; }
}
