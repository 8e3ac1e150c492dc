using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// ScanningState is the state the scan is completed with, not its present state.
/// </summary>
internal sealed class StopScanCommandRequest : LogRequest, IRequest<StopScanCommandResponse>
{
    /// <summary>
    /// Gets the ScanId of the scan to be stop.
    /// </summary>
    internal required string ScanId { get; init; }
    
    /// <summary>
    /// Gets the ScanningState of the scan.
    /// </summary>
    internal required ScanningState ScanningState { get; init; }
}
