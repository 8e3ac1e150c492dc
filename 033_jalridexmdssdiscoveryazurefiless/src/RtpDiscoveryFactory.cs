/*
 * Builds the real-time discovery handler for a handling type. Polling gets the client factory,
 * objects retriever, log aggregator and discovered handler. Event-based gets a class that throws
 * NotSupportedException when started.
 */
using jalridex.mdss.azurefiles;
using jalridex.mdss.caching;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal sealed class RtpDiscoveryFactory : IRtpDiscoveryFactory
    {
        private readonly IAzureFilesClientFactory _azureFilesClientFactory;
        private readonly IObjectsRetriever _objectsRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly ICommonLogAggregator _commonLogAggregator;

        public RtpDiscoveryFactory(
            IAzureFilesClientFactory azureFilesClientFactory,
            IObjectsRetriever objectsRetriever,
            IObjectDiscoveredHandler objectDiscoveredHandler,
            ICommonLogAggregator commonLogAggregator)
        {
            // Each collaborator is null-checked once; only the polling handler uses them.
            _azureFilesClientFactory = azureFilesClientFactory ?? throw new ArgumentNullException(nameof(azureFilesClientFactory));
            _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
            _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
        }

        public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
        {
            // A new handler is built on every call, and any type other than Polling or EventBased
            // throws ArgumentOutOfRangeException. EventBased is accepted here and fails only when
            // StartRealTimeDiscovery is called.
            return handlingType switch
            {
                RealTimeHandlingTypeMessage.Polling => new PollingRtpDiscovery(_azureFilesClientFactory, _objectsRetriever,
                    _commonLogAggregator,
                    _objectDiscoveredHandler),
                RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(),
                _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
            };
        }
    }
}
