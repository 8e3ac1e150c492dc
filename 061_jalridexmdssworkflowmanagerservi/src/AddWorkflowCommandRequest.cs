/*
 * Carries the workflow DTO to create and a flag that makes the handler skip validation, while its
 * user info comes from LogRequest.
 */
using jalridex.mdss.core.infrastructure;
using MediatR;

namespace jalridex.mdss.workflowmanager.service
{
    internal sealed class AddWorkflowCommandRequest : LogRequest, IRequest<AddWorkflowCommandResponse>
    {
        internal required AddWorkflowDto Workflow { get; init; }
        internal bool IsRequestFromOnboarding { get; init; }
    }
}
