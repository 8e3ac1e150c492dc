/*
 * Sends a core to a handler whose response may name a matching core with another Id.
 */
using MediatR;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class ValidateSameMetaDefenderCoreCommandRequest : IRequest<ValidateSameMetaDefenderCoreCommandResponse>
{
    internal MetaDefenderCore MetaDefenderCore { get; init; }
}
