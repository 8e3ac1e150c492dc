/*
 * Picks the discovery strategy for one request. An object rediscovery request always gets
 * Rediscovery. Otherwise the scan type decides: Instant and Scheduled get RegularDiscovery, and
 * RealTime gets RtpDiscovery, which defers to the real-time factory. Each call builds a new
 * strategy, and the factory only hands over the dependencies it was given.
 */
using jalridex.mdss.alibaba;
using jalridex.mdss.discovery.alibabacloud;
using jalridex.mdss.discovery.alibabacloud.service;
using System;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class DiscoveryFactory(
    IAlibabaCloudClientFactory alibabaCloudClientFactory,
    IObjectsRetriever objectsRetriever,
    IObjectDiscoveredHandler objectDiscoveredHandler,
    ISingleObjectRetriever singleObjectRetriever,
    IRtpDiscoveryFactory rtpDiscoveryFactory,
    IObjectEntryHandler objectEntryHandler)
    : IDiscoveryFactory
{
    /// <summary>
    /// Null dependencies are rejected here, so a missing registration fails when the factory is
    /// resolved rather than on the first request.
    /// </summary>
    private readonly IAlibabaCloudClientFactory _alibabaCloudClientFactory = alibabaCloudClientFactory ?? throw new ArgumentNullException(nameof(alibabaCloudClientFactory));
    private readonly IObjectsRetriever _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
    private readonly ISingleObjectRetriever _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
    private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));

    public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation)
    {
        // Checked before the scan type, so a rediscovery request on a real-time scan still goes to
        // Rediscovery.
        if (discoveryInformation.IsObjectRediscovery())
        {
            return new Rediscovery(_alibabaCloudClientFactory, _singleObjectRetriever, _objectDiscoveredHandler);
        };

        // Any other ScanTypeMessage value throws ArgumentOutOfRangeException, so a new scan type
        // needs its own arm here.
        return scanType switch
        {
            ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_alibabaCloudClientFactory, _objectsRetriever, _objectDiscoveredHandler, objectEntryHandler),
            ScanTypeMessage.RealTime => new RtpDiscovery(_rtpDiscoveryFactory),
            _ => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null)
        };
    }
}
