/*
 * Chooses the discovery strategy for a request, and each call returns a new instance. Object
 * rediscovery is checked first, so a request for a single object becomes a Rediscovery whatever
 * the scan type is. Otherwise the scan type decides: Instant and Scheduled scans share
 * RegularDiscovery, RealTime hands off to RtpDiscovery through the real-time factory, and any
 * other value throws. The factory keeps its dependencies only to pass them on, and its constructor
 * rejects any null dependency.
 */
using System;
using jalridex.mdcs.amazon;
using jalridex.mdss.discovery.amazonsdk.service;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class DiscoveryFactory : IDiscoveryFactory
{
    private readonly IAmazonClientFactory _amazonClientFactory;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;
    private readonly IObjectEntryHandler _objectEntryHandler;

    public DiscoveryFactory(IAmazonClientFactory amazonClientFactory,
        IObjectDiscoveredHandler objectDiscoveredHandler,
        IObjectsRetriever objectsRetriever,
        ISingleObjectRetriever singleObjectRetriever,
        IRtpDiscoveryFactory rtpDiscoveryFactory,
        IObjectEntryHandler objectEntryHandler)
    {
        _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
        _objectDiscoveredHandler = objectDiscoveredHandler ??
                                   throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _singleObjectRetriever =
            singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
    }

    public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation)
    {
        // A rediscovery ignores scanType entirely, so even an unknown scan type does not throw in
        // that case.
        return discoveryInformation.IsObjectRediscovery()
            ? new Rediscovery(_amazonClientFactory, _singleObjectRetriever, _objectDiscoveredHandler) as IDiscovery
            : scanType switch
            {
                ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_amazonClientFactory,
                    _objectsRetriever, _objectDiscoveredHandler, _objectEntryHandler),
                ScanTypeMessage.RealTime => new RtpDiscovery(_rtpDiscoveryFactory),
                _ => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null)
            };
    }
}
