/*
 * MediatR command carrying the base settings; its handler returns the built core.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

public sealed  class CreateMetaDefenderCoreCommandRequest : MetaDefenderCoreBaseCommandRequest, IRequest<CreateMetaDefenderCoreCommandResponse>
{
}
