/*
 * MediatR request carrying the scan instance DTO that the handler checks against its scan pool's
 * workflows; the property is set once.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class ScanInstanceValidatorRequest : IRequest<ScanInstanceValidatorResponse>
{
    internal required AddScanInstanceDto ScanInstance { get; init; }
}
