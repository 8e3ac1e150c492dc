/*
 * Chooses which discovery strategy handles a request: single-object rediscovery, a full listing
 * for instant and scheduled scans, or real-time discovery, and hands each one the collaborators it
 * needs.
 */
using jalridex.mdss.azurefiles;

namespace jalridex.mdss.discovery.azurefiles.service
{
    internal sealed class DiscoveryFactory : IDiscoveryFactory
    {
        private readonly IAzureFilesClientFactory _azureFilesClientFactory;
        private readonly IObjectsRetriever _objectsRetriever;
        private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
        private readonly ISingleObjectRetriever _singleObjectRetriever;
        private readonly IRtpDiscoveryFactory _rtpDiscoveryFactory;
        private readonly IObjectEntryHandler _objectEntryHandler;

        public DiscoveryFactory(
            IAzureFilesClientFactory azureFilesClientFactory,
            IObjectsRetriever objectsRetriever,
            IObjectDiscoveredHandler objectDiscoveredHandler,
            ISingleObjectRetriever singleObjectRetriever,
            IRtpDiscoveryFactory rtpDiscoveryFactory,
            IObjectEntryHandler objectEntryHandler)
        {
            // All six collaborators are null-checked once here and then shared by every strategy
            // this factory creates.
            _azureFilesClientFactory = azureFilesClientFactory ?? throw new ArgumentNullException(nameof(azureFilesClientFactory));
            _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
            _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
            _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
            _rtpDiscoveryFactory = rtpDiscoveryFactory ?? throw new ArgumentNullException(nameof(rtpDiscoveryFactory));
            _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        }

        /// <summary>
        /// The rediscovery guard is tested first, so an object rediscovery wins over any scan type;
        /// e.g. a Scheduled scan whose information is a rediscovery gets a Rediscovery, not a
        /// RegularDiscovery. RealTime leaves the choice of handling to the RTP factory, and any
        /// other scan type throws ArgumentOutOfRangeException.
        /// </summary>
        public IDiscovery CreateDiscoveryStrategy(ScanTypeMessage scanType,
            DiscoveryInformation discoveryInformation) => scanType switch
            {
                _ when discoveryInformation.IsObjectRediscovery() => new Rediscovery(_azureFilesClientFactory,
                    _singleObjectRetriever, _objectDiscoveredHandler),
                ScanTypeMessage.Instant or ScanTypeMessage.Scheduled => new RegularDiscovery(_azureFilesClientFactory,
                    _objectsRetriever, _objectDiscoveredHandler, _objectEntryHandler),
                ScanTypeMessage.RealTime => new RtpDiscovery(_rtpDiscoveryFactory),
                _ => throw new ArgumentOutOfRangeException(nameof(scanType), scanType, null)
            };
    }
}
