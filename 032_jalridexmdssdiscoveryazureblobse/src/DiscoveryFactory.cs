/*
 * Picks the discovery strategy for each request and hands it the dependencies it needs. Object
 * rediscovery is checked first and always wins. Otherwise the scan type decides: instant and
 * scheduled scans share the listing strategy, and real-time scans go to the real-time factory. The
 * factory itself keeps no state beyond the injected services.
 */
using jalridex.mdss.discovery.azureblob.service;
using System;
using Azure.Storage.Blobs;
using jalridex.mdcs.azureblob;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class DiscoveryFactory : IDiscoveryFactory
    {
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly IObjectsRetriever _objectsRetriever;
        private readonly ISingleObjectRetriever _singleObjectRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;
        private readonly IObjectEntryHandler _objectEntryHandler;

        public DiscoveryFactory(IAzureBlobClientFactory azureBlobClientFactory,
            IObjectsRetriever objectsRetriever,
            ISingleObjectRetriever singleObjectRetriever,
            IObjectDiscoveredHandler objectDiscoveredHandler,
            IRtpDiscoveryFactory rtpDiscoveryFactory,
            IObjectEntryHandler objectEntryHandler)
        {
            // Every dependency is required, so a null one fails here at construction instead of
            // when a strategy is built later.
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
            _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
            _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
            _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        }

        public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType, DiscoveryInformation discoveryInformation)
        {
            // This check runs before the scan type is read, so an object rediscovery gets
            // Rediscovery even during a real-time scan.
            if (discoveryInformation.IsObjectRediscovery())
            {
                return new Rediscovery(_azureBlobClientFactory, _singleObjectRetriever, _objectDiscoveredHandler);
            }

            // Any scan type other than Instant, Scheduled or RealTime throws
            // ArgumentOutOfRangeException carrying the bad value.
            return scanType switch
            {
                ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_azureBlobClientFactory, _objectsRetriever, _objectDiscoveredHandler, _objectEntryHandler),
                ScanTypeMessage.RealTime => new RtpDiscovery(_rtpDiscoveryFactory),
                _ => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null)
            };
        }
    }
}
