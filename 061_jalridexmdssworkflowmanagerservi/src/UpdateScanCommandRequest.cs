using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Represents the command request for updating scans.
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class UpdateScanCommandRequest : LogRequest, IRequest<UpdateScanCommandResponse>
{
    /// <summary>
    /// Gets the new Scan data.
    /// </summary>
    internal required UpdateScanDto Scan { get; init; }
}
