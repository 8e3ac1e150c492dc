/*
 * Holds the core that the create handler built from the request settings.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed  class CreateMetaDefenderCoreCommandResponse
{
    internal MetaDefenderCore MetaDefenderCore { get; init; }
}
