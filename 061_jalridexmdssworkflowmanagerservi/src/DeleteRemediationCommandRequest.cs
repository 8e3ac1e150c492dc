/*
 * MediatR command naming by id the remediation to delete, with the requesting user's info
 * inherited from LogRequest for auditing.
 */
using System.Diagnostics.CodeAnalysis;
using MediatR;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
internal sealed class DeleteRemediationCommandRequest : LogRequest, IRequest<DeleteRemediationCommandResponse>
{
    internal required string RemediationId { get; init; }
}
