using MediatR;
using jalridex.mdcs.common;

namespace jalridex.mdss.remediations.box.service
{
    /// <summary>
    /// Maps each handling type to its handling class, passing each one only the dependencies it
    /// uses.
    /// </summary>
    internal sealed class DeepCdrObjectHandlingFactory : IDeepCdrObjectHandlingFactory
    {
        private readonly IMediator _mediator;
        private readonly IObjectInformationBuilder _objectInformationBuilder;
        private readonly IFileApi _fileApi;
        private readonly IEventBusService _eventBusService;

        public DeepCdrObjectHandlingFactory(IMediator mediator, IObjectInformationBuilder objectInformationBuilder, IFileApi fileApi, IEventBusService eventBusService)
        {
            _mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));
            _objectInformationBuilder = objectInformationBuilder ?? throw new ArgumentNullException(nameof(objectInformationBuilder));
            _fileApi = fileApi ?? throw new ArgumentNullException(nameof(fileApi));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        }

        public IDeepCdrObjectHandling Create(DeepCdrObjectHandlingType deepCdrHandlingType, DeepCdrHandlingData deepCdrObjectHandlingData)
        {
            // Move maps to the keep handling. Any value other than Move, Encrypt or Delete throws
            // ArgumentOutOfRangeException.
            return deepCdrHandlingType switch
            {
                DeepCdrObjectHandlingType.Move => new KeepDeepCdrObjectHandling(_mediator, _eventBusService, deepCdrObjectHandlingData),
                DeepCdrObjectHandlingType.Encrypt => new EncryptDeepCdrObjectHandling(_mediator, deepCdrObjectHandlingData, _objectInformationBuilder,
                    _fileApi, _eventBusService),
                DeepCdrObjectHandlingType.Delete => new DeleteDeepCdrObjectHandling(_mediator, deepCdrObjectHandlingData, _eventBusService),
                _ => throw new ArgumentOutOfRangeException(nameof(deepCdrHandlingType))
            };
        }
    }
}
