/*
 * Storage query request: DbQueryType picks the operation, and Content carries its JSON parameters
 * for the id, client id, name or filtered lookups.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json;
using MediatR;

namespace jalridex.mdss.storages.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
public sealed class GetStoragesQueryRequest : IRequest<GetStoragesQueryResponse>
{
    public required DbQueryType DbQueryType { get; set; }
    public JsonElement? Content { get; set; }
    public string? StorageId { get; set; }
    public string? Source { get; set; }
}
