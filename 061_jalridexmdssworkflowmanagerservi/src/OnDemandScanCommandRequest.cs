/*
 * Serializable request for an on-demand scan of explicit file ids within a workflow, with the
 * scan, optional passwords and user. StorageProtocolType is optional and takes the enum's default
 * when not set.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class OnDemandScanCommandRequest : IRequest<OnDemandScanCommandResponse>
{
    public required IEnumerable<string> FileIds { get; init; }

    public required string WorkflowId { get; init; }

    public required ScanDto Scan { get; init; }

    public StorageProtocolType StorageProtocolType { get; init; }

    public IEnumerable<string>? Passwords { get; init; }

    public required UserInfo UserInfo { get; init; }
}
