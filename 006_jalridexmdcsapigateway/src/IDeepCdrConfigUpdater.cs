/*
 * Returns a DeepCdrConfig updated from the current config and the incoming DTO, synchronously.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    internal interface IDeepCdrConfigUpdater
    {
        DeepCdrConfig UpdateDeepCdrConfig(DeepCdrConfig deepCdrConfig, DeepCdrConfigDto deepCdrConfigParams);
    }
}
