/*
 * Base for the add, update and delete persist commands, supplying the target pool, which may be
 * null.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

public class PersistMetaDefenderCoreBaseCommandRequest
{
    internal CorePool CorePool { get; init; }
}
