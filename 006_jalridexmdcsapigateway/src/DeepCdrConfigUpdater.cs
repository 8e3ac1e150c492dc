/*
 * Merges a partial Deep CDR update into the stored config.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Fields left null in the DTO keep their current values.
    /// </summary>
    internal sealed class DeepCdrConfigUpdater : IDeepCdrConfigUpdater
    {
        public DeepCdrConfig UpdateDeepCdrConfig(DeepCdrConfig deepCdrConfig, DeepCdrConfigDto deepCdrConfigParams)
        {
            // A missing config starts from a new one, so the first update also creates it.
            // deepCdrConfigParams is dereferenced and must not be null.
            deepCdrConfig ??= new DeepCdrConfig();
            deepCdrConfig.IsDeepCdrPostActionEnabled = deepCdrConfigParams.IsDeepCdrPostActionEnabled ?? deepCdrConfig.IsDeepCdrPostActionEnabled;
            deepCdrConfig.DeepCdrOriginalFileHandlingType = deepCdrConfigParams.DeepCdrOriginalFileHandlingType ?? deepCdrConfig.DeepCdrOriginalFileHandlingType;
            // The same instance that was passed in is changed in place and returned.
            return deepCdrConfig;
        }
    }
}
