/*
 * Carries a built MetaDefenderCore plus the inherited CorePool to a MediatR handler.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class AddPersistMetaDefenderCoreCommandRequest : PersistMetaDefenderCoreBaseCommandRequest, IRequest<AddPersistMetaDefenderCoreCommandResponse>
{
    internal MetaDefenderCore MetaDefenderCore { get; init; }
}
