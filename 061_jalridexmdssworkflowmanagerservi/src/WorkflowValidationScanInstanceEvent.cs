using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Event to validate ScanInstances
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal class WorkflowValidationScanInstanceEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The type of validation message to perform
    /// </summary>
    public required ValidatedEventOperationType OperationType { get; init; }

    /// <summary>
    /// The scan instance event to validate.
    /// </summary>
    public required string ScanInstanceEvent { get; init; }
}
