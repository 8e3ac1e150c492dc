/*
 * Result of adding a scan. ScanId and Workflow are set on success, and Storage only when a
 * workflow snapshot was taken.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class AddScanCommandResponse : HandlerResponse
{
    internal string? ScanId { get; init; }
    internal WorkflowDto? Workflow { get; init; }
    internal NewStorage? Storage { get; init; }
}
