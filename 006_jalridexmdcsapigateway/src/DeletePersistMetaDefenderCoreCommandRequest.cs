/*
 * Carries the loaded core and its possibly null pool to the handler that removes the record.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class DeletePersistMetaDefenderCoreCommandRequest : PersistMetaDefenderCoreBaseCommandRequest, IRequest<DeletePersistMetaDefenderCoreCommandResponse>
{
    internal MetaDefenderCore MetaDefenderCore { get; init; }
}
