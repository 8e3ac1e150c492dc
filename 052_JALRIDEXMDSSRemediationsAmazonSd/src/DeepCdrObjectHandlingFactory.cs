using MediatR;
using JALRIDEX.MDCS.Common;
using JALRIDEX.MDSS.EventBus.Common.Contract;

namespace JALRIDEX.MDSS.Remediations.AmazonSdk.Service;

/// <summary>
/// Picks the handling strategy for a Deep CDR result; each strategy gets only the dependencies it
/// uses, so Keep and Delete never touch the file API or the object information builder.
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
        return deepCdrHandlingType switch
        {
            DeepCdrObjectHandlingType.Keep => new KeepDeepCdrObjectHandling(_mediator, _eventBusService, deepCdrObjectHandlingData),
            DeepCdrObjectHandlingType.Encrypt => new EncryptDeepCdrObjectHandling(_mediator, deepCdrObjectHandlingData, _objectInformationBuilder, _fileApi, _eventBusService),
            DeepCdrObjectHandlingType.Delete => new DeleteDeepCdrObjectHandling(_mediator, deepCdrObjectHandlingData, _eventBusService),
            _ => throw new ArgumentOutOfRangeException(nameof(deepCdrHandlingType))
        };
    }
}
