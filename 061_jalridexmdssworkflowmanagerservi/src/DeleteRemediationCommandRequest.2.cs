/*
 * MediatR command naming the remediations to delete by id; it extends LogRequest, and
 * RemediationIds must be set when the request is created.
 */
using MediatR;

namespace jalridex.mdss.workflowmanager.service
{
    [Serializable]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Requests")]
    sealed class DeleteRemediationCommandRequest : LogRequest, IRequest<DeleteRemediationCommandResponse>
    {
        internal required List<string> RemediationIds { get; init; }
    }
}
