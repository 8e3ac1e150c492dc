/*
 * MediatR request naming the remediation id to change and the requested update DTO, answered with
 * an UpdateRemediationCommandResponse.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

[Serializable]
internal sealed class UpdateRemediationCommandRequest : LogRequest, IRequest<UpdateRemediationCommandResponse>
{
    internal required string Id { get; init; }
    internal required UpdateRemediationDto UpdateRemediationDto { get; init; }
}
