/*
 * Result of a rule query, carrying the rule names alongside the status, message and key.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdcs.scanning;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
public class GetMdCoreInstanceRulesQueryResponse : HandlerResponse
{
    /// <summary>
    /// Set only on success and left null on every failed status.
    /// </summary>
    public IEnumerable<string>? Rules { get; init; }
}
