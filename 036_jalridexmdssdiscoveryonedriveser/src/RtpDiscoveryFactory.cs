/*
 * Creates the real-time discovery strategy for a handling type. Polling gets a PollingRtpDiscovery
 * built from the injected retriever, handlers, log aggregator and owner helper. Event-based
 * handling gets an EventBasedRtpDiscovery that takes none of them. DiscoveryFactory calls it for
 * real-time scans.
 */
using jalridex.mdss.caching;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class RtpDiscoveryFactory : IRtpDiscoveryFactory
{
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly ICommonLogAggregator _commonLogAggregator;
    private readonly IObjectOwnerHelper _objectOwnerHelper;
    private readonly IObjectEntryHandler _objectEntryHandler;

    /// <summary>
    /// Every dependency is required and a null one throws ArgumentNullException. All of them are
    /// used only by the polling strategy.
    /// </summary>
    public RtpDiscoveryFactory(IObjectsRetriever objectsRetriever,
        IObjectDiscoveredHandler objectDiscoveredHandler, ICommonLogAggregator commonLogAggregator,
        IObjectOwnerHelper objectOwnerHelper, IObjectEntryHandler objectEntryHandler)
    {
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        _objectOwnerHelper = objectOwnerHelper ?? throw new ArgumentNullException(nameof(objectOwnerHelper));
    }

    /// <summary>
    /// Each call returns a new strategy instance. A handling type other than Polling or EventBased
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
    {
        return handlingType switch
        {
            RealTimeHandlingTypeMessage.Polling => new PollingRtpDiscovery(_objectsRetriever,
                _objectDiscoveredHandler, _commonLogAggregator, _objectOwnerHelper, _objectEntryHandler),
            RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(),
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
        };
    }
}
