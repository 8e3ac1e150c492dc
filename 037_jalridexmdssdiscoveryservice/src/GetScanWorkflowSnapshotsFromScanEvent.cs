/*
 * Serializable bus message that asks for the workflow snapshots of one scan, given only its scan
 * id.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.discovery.service;

[ExcludeFromCodeCoverage(Justification =
    "We do not have unit tests for Events")]
[Serializable]
public sealed class GetScanWorkflowSnapshotsFromScanEvent : EventBusInternalMessage
{
    public required string ScanId { get; set; }
}
