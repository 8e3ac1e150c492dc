/*
 * Read result for group queries: Content holds a single serialized group or count, ListContent
 * holds the serialized group list, and the unused member stays null.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using MediatR;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public sealed class GroupDbQueryCommandResponse : HandlerResponse
{
    public IEnumerable<JsonElement>? ListContent { get; set; }
    public JsonElement? Content { get; set; }
}
