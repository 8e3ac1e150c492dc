/*
 * Builds the handler for a failed object discovery according to its kind: discovery, rediscovery
 * or on-demand. Every call creates a new handler from the services injected once into the factory.
 * Rediscovery and on-demand handlers also get the object entry service, which the discovery
 * handler does not receive.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdss.optel;

namespace jalridex.mdss.discovery.service;

internal sealed class ObjectDiscoveryFailedHandlerFactory : IObjectDiscoveryFailedHandlerFactory
{
    private readonly IObjectEntryService _objectEntryService;
    private readonly IProcessLogService _processLogService;
    private readonly ITraceService _traceService;

    public ObjectDiscoveryFailedHandlerFactory(
        IObjectEntryService objectEntryService,
        IProcessLogService processLogService,
        ITraceService traceService
    )
    {
        _objectEntryService = objectEntryService;
        _processLogService = processLogService;
        _traceService = traceService;
    }

    public IObjectDiscoveryFailedHandler Create(ObjectDiscoveryFailedType objectDiscoveryFailedType)
    {
        // Any value other than the three handled kinds, such as an undefined integer cast to the
        // enum, throws ArgumentOutOfRangeException instead of returning null.
        IObjectDiscoveryFailedHandler handler = objectDiscoveryFailedType switch
        {
            ObjectDiscoveryFailedType.Discovery => new ObjectDiscoveryFailedDiscoveryHandler(_processLogService, _traceService),
            ObjectDiscoveryFailedType.Rediscovery => new ObjectDiscoveryFailedRediscoveryHandler(_objectEntryService, _processLogService, _traceService),
            ObjectDiscoveryFailedType.OnDemand => new ObjectDiscoveryFailedOnDemandHandler(_objectEntryService, _processLogService, _traceService),
            _ => throw new ArgumentOutOfRangeException(nameof(objectDiscoveryFailedType), objectDiscoveryFailedType, null)
        };

        return handler;
    }
}
