using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// The event to import a scan pool.
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Events")]
[Serializable]
internal sealed class ImportScanPoolEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// The scan pool to import.
    /// </summary>
    public required ImportScanPoolDto ScanPool { get; set; }
}
