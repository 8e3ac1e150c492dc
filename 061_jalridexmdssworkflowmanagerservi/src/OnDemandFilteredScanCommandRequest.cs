/*
 * Serializable MediatR request for an on-demand scan restricted by a file enumeration filter. It
 * carries the scan, workflow id, optional passwords, requesting user and storage protocol type,
 * and is answered with an OnDemandFilteredScanCommandResponse.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class OnDemandFilteredScanCommandRequest : IRequest<OnDemandFilteredScanCommandResponse>
{
    public required ScanDto Scan { get; init; }

    public required string WorkflowId { get; init; }

    public IEnumerable<string>? Passwords { get; init; }

    public required FileEnumerationFilter FilterParameters { get; init; }

    public required UserInfo UserInfo { get; init; }

    public required StorageProtocolType StorageProtocolType { get; init; }
}
