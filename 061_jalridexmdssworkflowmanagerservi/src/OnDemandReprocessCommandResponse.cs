using jalridex.mdcs.common;
using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Response for OnDemandReprocessCommand
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class OnDemandReprocessCommandResponse : HandlerResponse
{
}
