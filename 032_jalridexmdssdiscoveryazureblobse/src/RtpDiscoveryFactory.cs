/*
 * Builds the real-time discovery variant for a handling type. Polling gets the listing retriever
 * and event-based gets the single-object retriever. Both also get the client factory, the
 * discovered-object handler and the log aggregator.
 */
using Azure.Storage.Blobs;
using jalridex.mdcs.azureblob;
using jalridex.mdss.caching;
using System;

namespace jalridex.mdss.discovery.azureblob.service
{
    internal sealed class RtpDiscoveryFactory : IRtpDiscoveryFactory
    {
        /// <summary>
        /// These fields are held only to pass on; every variant created by this factory gets the
        /// same instances.
        /// </summary>
        private readonly IAzureBlobClientFactory _azureBlobClientFactory;
        private readonly IObjectsRetriever _objectsRetriever;
        private readonly ISingleObjectRetriever _singleObjectRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly ICommonLogAggregator _commonLogAggregator;

        public RtpDiscoveryFactory(IAzureBlobClientFactory azureBlobClientFactory,
            IObjectsRetriever objectsRetriever,
            ISingleObjectRetriever singleObjectRetriever,
            IObjectDiscoveredHandler objectDiscoveredHandler,
            ICommonLogAggregator commonLogAggregator)
        {
            // Every dependency is required; a null one fails at construction.
            _azureBlobClientFactory = azureBlobClientFactory ?? throw new ArgumentNullException(nameof(azureBlobClientFactory));
            _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
            _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
            _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        }

        public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
        {
            // An unknown handling type throws ArgumentOutOfRangeException carrying the value, so
            // no variant is created by default.
            return handlingType switch
            {
                RealTimeHandlingTypeMessage.Polling => new PollingRtpDiscovery(_azureBlobClientFactory, _objectsRetriever, _objectDiscoveredHandler, _commonLogAggregator),
                RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(_azureBlobClientFactory, _singleObjectRetriever, _objectDiscoveredHandler, _commonLogAggregator),
                _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
            };
        }
    }
}
