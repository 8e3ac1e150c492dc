using System.Diagnostics.CodeAnalysis;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Holds the response for the <see cref="UpdateScanCommandHandler"/>
/// </summary>
[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Response")]
internal sealed class UpdateScanCommandResponse : HandlerResponse
{
    /// <summary>
    /// Gets the Workflow.
    /// </summary>
    internal WorkflowDto? Workflow { get; init; }
    
    /// <summary>
    /// Gets the storage.
    /// </summary>
    internal NewStorage? Storage { get; init; }
}
