/*
 * MediatR command carrying both the rebuilt and the stored core plus the inherited target pool.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class UpdatePersistMetaDefenderCoreCommandRequest : PersistMetaDefenderCoreBaseCommandRequest, IRequest<UpdatePersistMetaDefenderCoreCommandResponse>
{
    internal MetaDefenderCore UpdatedMetaDefenderCore { get; init; }
    internal MetaDefenderCore CurrentMetaDefenderCore { get; init; }
}
