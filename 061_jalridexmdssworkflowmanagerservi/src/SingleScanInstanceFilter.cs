using System.Diagnostics.CodeAnalysis;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Filter for single scan instance
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class SingleScanInstanceFilter
{
    /// <summary>
    /// Id of the scan instance to retrieve.
    /// </summary>
    public string? ScanInstanceId { get; init; }
}
