using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Represents the response from deleting a scheduled scan pipeline.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Responses")]
internal sealed class DeleteScheduledScanPipelineResponse : HandlerResponse
{
}
