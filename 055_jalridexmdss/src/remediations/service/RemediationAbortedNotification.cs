using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Notification published when a file's remediation is aborted by cancellation or failure
/// </summary>
internal sealed class RemediationAbortedNotification : INotification
{
    /// <summary>
    /// All four members are required, so a notification cannot be built without the scan, file,
    /// workflow and terminal state.
    /// </summary>
    public required ScanDto Scan { get; init; }
    public required FileDto File { get; init; }
    public required WorkflowDto Workflow { get; init; }
    public required RemediationTerminalState TerminalState { get; init; }
}
