/*
 * Picks the Deep CDR handling for a converted object's original from the requested type and builds
 * it with the services that handling needs. Keep needs only the handling data, delete needs the
 * object operations, and encrypt also needs the information builder, AES factory and file API.
 * Each call builds a new handling instance, and an unknown type throws
 * ArgumentOutOfRangeException.
 */
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.azureblob.service
{
    internal sealed class DeepCdrObjectHandlingFactory(IObjectOperationsService objectOperationsService, IObjectInformationBuilder objectInformationBuilder,
        IFileApi fileApi, IManagedAesFactory managedAesFactory) : IDeepCdrObjectHandlingFactory
    {
        public IDeepCdrObjectHandling Create(DeepCdrObjectHandlingType deepCdrHandlingType, DeepCdrHandlingData deepCdrObjectHandlingData) =>
            deepCdrHandlingType switch
            {
                DeepCdrObjectHandlingType.Keep => new KeepDeepCdrObjectHandling(deepCdrObjectHandlingData),
                DeepCdrObjectHandlingType.Encrypt => new EncryptDeepCdrObjectHandling(objectOperationsService, objectInformationBuilder, managedAesFactory,
                    fileApi, deepCdrObjectHandlingData),
                DeepCdrObjectHandlingType.Delete => new DeleteDeepCdrObjectHandling(objectOperationsService, deepCdrObjectHandlingData),
                _ => throw new ArgumentOutOfRangeException(nameof(deepCdrHandlingType))
            };
    }
}
