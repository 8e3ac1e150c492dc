/*
 * Query for several API keys: Input holds the search value and QueryToCall picks how it is used.
 * The handler accepts only QueryByUserId.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class GetMultipleApiKeysQueryRequest : IRequest<GetMultipleApiKeysQueryResponse>
{
    internal required string Input { get; init; }
    internal required ApiKeyQueryType QueryToCall { get; init; }
}
