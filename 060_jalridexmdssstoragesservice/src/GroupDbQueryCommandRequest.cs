/*
 * Names which group read to run and, for lookups by ID, carries the JSON payload holding the group
 * ID; other query types leave Content empty.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdcs.common;
using System.Text.Json;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class GroupDbQueryCommandRequest : IRequest<GroupDbQueryCommandResponse>
{
    required public DbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
}
