/*
 * Names the scan instance whose rules are fetched; the API key is optional and sent only when
 * non-empty.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdcs.scanning;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
[Serializable]
public class GetMdCoreInstanceRulesQueryRequest : IRequest<GetMdCoreInstanceRulesQueryResponse>
{
    public required string ScanInstanceUrl { get; init; }
    public string? ScanInstanceApiKey { get; init; }
}
