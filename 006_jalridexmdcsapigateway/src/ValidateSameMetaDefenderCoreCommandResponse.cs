/*
 * A null MetaDefenderCore means no match, so the update proceeds.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public sealed class ValidateSameMetaDefenderCoreCommandResponse
{
    internal MetaDefenderCore MetaDefenderCore { get; init; }
}
