using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

/// <summary>
/// Input data for OnDemandReprocess
/// </summary>
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for EventBus message files")]
public class OnDemandReprocessEvent : EventBusInternalLogMessage
{
    /// <summary>
    /// Identifier of the scan to query
    /// </summary>
    public required string ScanId { get; set; }

    /// <summary>
    /// Identifier of the workflow to execute
    /// </summary>
    public required string WorkflowId { get; set; }

    /// <summary>
    /// The storage protocol type for each file type.
    /// This value is only needed when processing files in storage.
    /// </summary>
    public StorageProtocolType StorageProtocolType { get; set; }

    /// <summary>
    /// Denote a passphrase for scanning, if workflow requires encrypt/decrypt policy
    /// </summary>
    public IEnumerable<string>? Passwords { get; set; }

    /// <summary>
    /// The criteria to discover only certain files.
    /// </summary>
    public FileEnumerationFilter? FileEnumerationFilter { get; set; }

    /// <summary>
    /// The reprocess type
    /// </summary>
    public required OnDemandReprocessType ReprocessType { get; set; }

    /// <summary>
    /// The list of File IDs that are eligible for reprocessing
    /// </summary>
    public IEnumerable<string>? FileIds { get; set; }
}
