/*
 * Chooses the strategy that handles one discovery request and hands it the collaborators it needs.
 * The six dependencies are checked for null once in the constructor and are only passed on to
 * strategies built per call. Object rediscovery takes priority over the scan type, so a
 * rediscovery request never reaches the scan-type switch. Otherwise instant and scheduled scans
 * get RegularDiscovery, and real-time scans get RtpDiscovery, which makes a second choice through
 * the real-time factory.
 */
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class DiscoveryFactory : IDiscoveryFactory
{
    private readonly IGrpcClientFactory _clientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveryHandler _objectDiscoveryHandler;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;
    private readonly IObjectEntryHandler _objectEntryHandler;

    public DiscoveryFactory(
        IGrpcClientFactory clientFactory,
        IObjectsRetriever objectsRetriever,
        IObjectDiscoveryHandler objectDiscoveryHandler,
        ISingleObjectRetriever singleObjectRetriever,
        IRtpDiscoveryFactory rtpDiscoveryFactory,
        IObjectEntryHandler objectEntryHandler)
    {
        _clientFactory = clientFactory ?? throw new ArgumentNullException(nameof(clientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveryHandler = objectDiscoveryHandler ?? throw new ArgumentNullException(nameof(objectDiscoveryHandler));
        _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
    }

    /// <summary>
    /// Each call builds a new strategy instance, so nothing found during one discovery is kept for
    /// the next. The strategies share only the injected services.
    /// </summary>
    public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation)
    {
        // This check runs first, so a rediscovery request of any scan type, including real-time,
        // ends up in Rediscovery.
        if (discoveryInformation.IsObjectRediscovery())
            return new Rediscovery(_clientFactory, _singleObjectRetriever, _objectDiscoveryHandler);

        // Instant and scheduled scans walk the share. Real-time scanning goes to the real-time
        // factory, and unknown values throw.
        return scanType switch
        {
            ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_clientFactory,
                _objectsRetriever, _objectDiscoveryHandler, _objectEntryHandler),
            ScanTypeMessage.RealTime => new RtpDiscovery(_rtpDiscoveryFactory),
            _ => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null)
        };
    }
}
