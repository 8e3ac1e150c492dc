/*
 * MediatR command carrying the AddRemediationDto to add; the UserInfo it inherits from LogRequest
 * goes into the audit log.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class AddRemediationCommandRequest : LogRequest, IRequest<AddRemediationCommandResponse>
{
    internal required AddRemediationDto AddRemediationDto { get; init; }
}
