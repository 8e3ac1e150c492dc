/*
 * Result of a single API key lookup, adding the found key to the common handler response fields.
 */
using jalridex.mdss.core.infrastructure;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.identity.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class GetSingleApiKeyQueryResponse : HandlerResponse
{
    /// <summary>
    /// Null on NotFound and Error responses; set only when a key matched.
    /// </summary>
    internal ApiKeyDto? ApiKey { get; init; }
}
