/*
 * Result of a multi-key query; ApiKeys stays null unless the handler reached the user-id lookup.
 */
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[SuppressMessage("Performance", "MA0048:File name must match type name", Justification = "Service endpoint")]
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetMultipleApiKeysQueryResponse : HandlerResponse
{
    internal IEnumerable<ApiKeyDto> ApiKeys { get; init; } = null!;
}
