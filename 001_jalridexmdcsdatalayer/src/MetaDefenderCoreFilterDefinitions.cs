/*
 * Builds a MongoDB equality filter that matches core records whose CorePoolId equals the given
 * pool id.
 */
using MongoDB.Driver;
using jalridex.mdcs.models;

namespace jalridex.mdcs.data.layer;

internal static class MetaDefenderCoreFilterDefinitions
{
    public static FilterDefinition<MetaDefenderCore> CorePoolIdFilterDefinition(string corePoolId)
    {
        return Builders<MetaDefenderCore>.Filter.Eq(e => e.CorePoolId, corePoolId);
    }

}
