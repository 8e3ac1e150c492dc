using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to import a scan instance.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class ImportScanInstanceEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan instance to import.
    /// </summary>
    public required ImportScanInstanceDto ScanInstance { get; set; }
}
