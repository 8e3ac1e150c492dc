/*
 * Chooses and builds the discovery strategy for one request. A request that IsObjectRediscovery
 * flags gets a Rediscovery over a single object. Otherwise the scan type decides between
 * RegularDiscovery, which lists the storage, and RtpDiscovery. Each call returns a new strategy
 * built from the collaborators injected here, so the factory keeps no per-request state.
 */
using jalridex.mdss.discovery;
using jalridex.mdss.googlecloud;

namespace jalridex.mdss.discovery.googlecloud.service;

internal sealed class DiscoveryFactory : IDiscoveryFactory
{
    private readonly IGoogleCloudClientFactory _clientFactory;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;
    private readonly IObjectEntryHandler _objectEntryHandler;
    
    public DiscoveryFactory(
        IGoogleCloudClientFactory clientFactory, 
        ISingleObjectRetriever singleObjectRetriever,
        IObjectsRetriever objectsRetriever, 
        IObjectDiscoveredHandler objectDiscoveredHandler, 
        IRtpDiscoveryFactory rtpDiscoveryFactory,
        IObjectEntryHandler objectEntryHandler)
    {
        // A null dependency fails construction at once with ArgumentNullException naming the
        // parameter, rather than failing later inside a strategy.
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _singleObjectRetriever = 
            singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler = 
            objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
    }

    public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation)
    {
        // This is checked before the scan type, so a rediscovery request never reaches the switch
        // and cannot hit its out-of-range arm.
        if (discoveryInformation.IsObjectRediscovery())
        {
            return new Rediscovery(_clientFactory, _singleObjectRetriever, _objectDiscoveredHandler);
        }
        
        // Instant and Scheduled share RegularDiscovery. RealTime gets only the Rtp factory, which
        // picks its own variant later. Any other value throws.
        IDiscovery discovery = scanType switch
        {
            ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_clientFactory, _objectsRetriever, _objectDiscoveredHandler, _objectEntryHandler),
            ScanTypeMessage.RealTime => new RtpDiscovery(_rtpDiscoveryFactory),
            _ => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null),
        };

        return discovery;
    }
}
