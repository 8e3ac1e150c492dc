/*
 * Builds the handling object for a Deep CDR result from the requested handling type, giving each
 * one only the services it needs along with the handling data. Keep gets only the data. Delete
 * also gets the object operations service. Encrypt additionally gets the information builder, the
 * AES factory and the file API. Any other enum value throws ArgumentOutOfRangeException.
 */
using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.box.service
{
    internal sealed class DeepCdrObjectHandlingFactory : IDeepCdrObjectHandlingFactory
    {
        private readonly IObjectOperationsService _objectOperationsService;
        private readonly IObjectInformationBuilder _objectInformationBuilder;
        private readonly IFileApi _fileApi;
        private readonly IManagedAesFactory _managedAesFactory;

        /// <summary>
        /// Every dependency is required at construction even though Keep uses none of them, so a
        /// missing registration fails when the factory is built.
        /// </summary>
        public DeepCdrObjectHandlingFactory(IObjectOperationsService objectOperationsService, IObjectInformationBuilder objectInformationBuilder, IFileApi fileApi, IManagedAesFactory managedAesFactory)
        {
            _objectOperationsService = objectOperationsService ?? throw new ArgumentNullException(nameof(objectOperationsService));
            _objectInformationBuilder = objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
            _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        public IDeepCdrObjectHandling Create(DeepCdrObjectHandlingType deepCdrHandlingType, DeepCdrHandlingData deepCdrObjectHandlingData)
        {
            // A new handling instance is created on each call, while the injected services are
            // shared by all of them.
            return deepCdrHandlingType switch
            {
                DeepCdrObjectHandlingType.Keep => new KeepDeepCdrObjectHandling(deepCdrObjectHandlingData),
                DeepCdrObjectHandlingType.Encrypt => new EncryptDeepCdrObjectHandling(_objectOperationsService, _objectInformationBuilder,
                    _managedAesFactory, _fileApi, deepCdrObjectHandlingData),
                DeepCdrObjectHandlingType.Delete => new DeleteDeepCdrObjectHandling(_objectOperationsService, deepCdrObjectHandlingData),
                _ => throw new ArgumentOutOfRangeException(nameof(deepCdrHandlingType))
            };
        }
    }
}
