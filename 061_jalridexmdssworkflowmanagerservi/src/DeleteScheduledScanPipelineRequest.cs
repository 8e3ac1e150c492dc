using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Represents a request to delete scheduled scans.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteScheduledScanPipelineRequest
{
    /// <summary>
    /// The collection of scheduled scan IDs to be deleted.
    /// </summary>
    public IEnumerable<string> ScheduledScanIds { get; set; } = [];
}
