/*
 * User query request holding a required input string and a required QueryToCall selector, both
 * init-only; the class is excluded from code coverage.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
internal sealed class GetUserQueryRpcEvent : EventBusInternalMessage
{
    public required string Input { get; init; }
    public required QueryToCall QueryToCall { get; init; }
}
