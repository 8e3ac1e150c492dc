/*
 * Builds the Rtp discovery variant for a RealTimeHandlingTypeMessage. The collaborators injected
 * once into the factory are shared by every variant it creates. Polling gets the objects retriever
 * that lists storage, event-based gets the single-object retriever, and both get the log
 * aggregator and the discovered handler.
 */
using jalridex.mdss.caching;
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.discovery.googlecloud.service;

internal sealed class RtpDiscoveryFactory : IRtpDiscoveryFactory
{
    private readonly IGoogleCloudClientFactory _clientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly ICommonLogAggregator _commonLogAggregator;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;

    public RtpDiscoveryFactory(IGoogleCloudClientFactory clientFactory, IObjectsRetriever objectsRetriever,
        ISingleObjectRetriever singleObjectRetriever, ICommonLogAggregator commonLogAggregator,
        IObjectDiscoveredHandler objectDiscoveredHandler)
    {
        // A null dependency fails here with ArgumentNullException rather than inside a created
        // discovery.
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _singleObjectRetriever =
            singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        _objectDiscoveredHandler =
            objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
    }
    public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
    {
         // Each call returns a new instance. A handling type other than Polling or EventBased
         // throws ArgumentOutOfRangeException carrying the value.
         IRtpDiscovery rtpDiscovery = handlingType switch
         {
             RealTimeHandlingTypeMessage.Polling => new PollingRtpDiscovery(_clientFactory, _objectsRetriever,
                 _objectDiscoveredHandler, _commonLogAggregator),
             RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(_clientFactory,
                 _singleObjectRetriever, _objectDiscoveredHandler, _commonLogAggregator),
             _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
         };

         return rtpDiscovery;
    }
}
