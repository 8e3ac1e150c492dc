/*
 * Picks the discovery strategy for a scan request. Object rediscovery requests get a Rediscovery
 * whatever the scan type. Otherwise, instant and scheduled scans get a RegularDiscovery and
 * real-time scans get an RtpDiscovery made by the injected real-time factory. The collaborators
 * are injected once and shared by every strategy built here, and each call returns a new strategy
 * object.
 */
using jalridex.mdss.caching;

namespace jalridex.mdss.discovery.onedrive.service;

internal sealed class DiscoveryFactory : IDiscoveryFactory
{
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;
    private readonly IObjectOwnerHelper _objectOwnerHelper;
    private readonly IObjectEntryHandler _objectEntryHandler;

    /// <summary>
    /// Every dependency is required. A null one throws ArgumentNullException here, so a bad
    /// registration fails before any scan is handled.
    /// </summary>
    public DiscoveryFactory(ISingleObjectRetriever singleObjectRetriever,
        IObjectsRetriever objectsRetriever, IObjectDiscoveredHandler objectDiscoveredHandler,
        IRtpDiscoveryFactory rtpDiscoveryFactory, IObjectOwnerHelper objectOwnerHelper, IObjectEntryHandler objectEntryHandler)
    {
        _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
        _objectOwnerHelper = objectOwnerHelper ?? throw new ArgumentNullException(nameof(objectOwnerHelper));
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
    }

    /// <summary>
    /// The rediscovery check runs before the scan type is looked at, so a rediscovery request never
    /// reaches the switch. A scan type other than Instant, Scheduled or RealTime throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation) =>
        discoveryInformation.IsObjectRediscovery()
            ? new Rediscovery(_singleObjectRetriever, _objectDiscoveredHandler, _objectOwnerHelper)
            : scanType switch
            {
                ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_objectsRetriever,
                    _objectDiscoveredHandler, _objectOwnerHelper, _objectEntryHandler),
                ScanTypeMessage.RealTime => new RtpDiscovery(_rtpDiscoveryFactory),
                _ => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null)
            };
}
