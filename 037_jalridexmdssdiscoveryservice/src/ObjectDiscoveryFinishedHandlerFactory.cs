/*
 * Builds the handler that runs when an object discovery finishes, chosen by discovery kind. The
 * factory holds every dependency that any of the three handlers needs and passes each handler only
 * its own subset. Every Create call returns a new handler instance, so handlers share the
 * factory's injected services but no state of their own.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using jalridex.mdss.caching;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;

namespace jalridex.mdss.discovery.service;

internal sealed class ObjectDiscoveryFinishedHandlerFactory : IObjectDiscoveryFinishedHandlerFactory
{
    /// <summary>
    /// Passed only to the discovery handler, together with the identity and validation services and
    /// the mediator.
    /// </summary>
    private readonly ICommonLogAggregator _commonLogAggregator;
    private readonly IObjectIdentityService _objectIdentityService;
    /// <summary>
    /// Given to the discovery and rediscovery handlers, not to the on-demand handler.
    /// </summary>
    private readonly IObjectEntryService _objectEntryService;
    /// <summary>
    /// The publisher, trace service and tenant provider go to all three handlers.
    /// </summary>
    private readonly IDiscoveredObjectEventPublisher _discoveredObjectEventPublisher;
    private readonly IFileProcessedValidationService _fileProcessedValidationService;
    /// <summary>
    /// Given only to the rediscovery and on-demand handlers; the discovery handler receives no
    /// scope factory.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private readonly IMediator _mediator;
    private readonly ITraceService _traceService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;

    public ObjectDiscoveryFinishedHandlerFactory(
        ICommonLogAggregator commonLogAggregator,
        IObjectIdentityService objectIdentityService,
        IObjectEntryService objectEntryService,
        IDiscoveredObjectEventPublisher discoveredObjectEventPublisher,
        IFileProcessedValidationService fileProcessedValidationService,
        IServiceScopeFactory serviceScopeFactory,
        IMediator mediator,
        ITraceService traceService,
        IEventBusTenantProvider eventBusTenantProvider
        )
    {
        _commonLogAggregator = commonLogAggregator;
        _objectIdentityService = objectIdentityService;
        _objectEntryService = objectEntryService;
        _discoveredObjectEventPublisher = discoveredObjectEventPublisher;
        _fileProcessedValidationService = fileProcessedValidationService;
        _serviceScopeFactory = serviceScopeFactory;
        _mediator = mediator;
        _traceService = traceService;
        _eventBusTenantProvider = eventBusTenantProvider;
    }

    public IObjectDiscoveryFinishedHandler Create(ObjectDiscoveryType objectDiscoveryType)
    {
        // An enum value outside the three handled kinds throws ArgumentOutOfRangeException instead
        // of returning null.
        IObjectDiscoveryFinishedHandler handler = objectDiscoveryType switch
        {
            ObjectDiscoveryType.Discovery => new ObjectDiscoveryFinishedDiscoveryHandler(_commonLogAggregator, _objectIdentityService, _objectEntryService, _discoveredObjectEventPublisher, _fileProcessedValidationService, _mediator, _traceService, _eventBusTenantProvider),
            ObjectDiscoveryType.Rediscovery => new ObjectDiscoveryFinishedRediscoveryHandler(_objectEntryService, _discoveredObjectEventPublisher, _serviceScopeFactory, _traceService, _eventBusTenantProvider),
            ObjectDiscoveryType.OnDemand => new ObjectDiscoveryFinishedOnDemandHandler(_discoveredObjectEventPublisher, _serviceScopeFactory, _traceService, _eventBusTenantProvider),
            _ => throw new ArgumentOutOfRangeException(nameof(objectDiscoveryType), objectDiscoveryType, null)
        };
        return handler;
    }
}
