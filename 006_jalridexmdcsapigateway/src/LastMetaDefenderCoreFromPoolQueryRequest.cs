/*
 * Both Ids are set by the delete pipeline before the delete.
 */
using MediatR;

namespace jalridex.mdcs.api.gateway;

internal sealed class LastMetaDefenderCoreFromPoolQueryRequest : IRequest<LastMetaDefenderCoreFromPoolQueryResponse>
{
    public string MdCoreId { get; init; }
    public string CorePoolId { get; init; }
}
