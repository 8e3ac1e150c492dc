/*
 * Maps the process-wide real-time handling setting to a strategy that processes a batch of
 * discovered objects. DiscoverNewObjects also receives the log aggregator, while
 * DiscoverAllObjectsDroppedOnShare gets only the object discovery handler. A fresh strategy is
 * returned on each call, and any other enum value throws ArgumentOutOfRangeException.
 */
using jalridex.mdss.caching;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class ProcessingHandlingFactory : IDiscoveryHandlingFactory
{
    private readonly IObjectDiscoveryHandler _objectDiscoveryHandler;
    private readonly ICommonLogAggregator _commonLogAggregator;

    public ProcessingHandlingFactory(IObjectDiscoveryHandler objectDiscoveryHandler,
        ICommonLogAggregator commonLogAggregator)
    {
        _objectDiscoveryHandler = objectDiscoveryHandler ?? throw new ArgumentNullException(nameof(objectDiscoveryHandler));
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
    }

    public IDiscoveryHandlingStrategy CreateProcessingHandlingStrategy(RtpHandlingStrategy strategy)
    {
        return strategy switch
        {
            RtpHandlingStrategy.DiscoverNewObjects => new DiscoverNewObjectsStrategy(
                _objectDiscoveryHandler, _commonLogAggregator),
            RtpHandlingStrategy.DiscoverAllObjectsDroppedOnShare => new DiscoverAllObjectsStrategy(
                _objectDiscoveryHandler),
            _ => throw new ArgumentOutOfRangeException(nameof(strategy), strategy, null)
        };
    }
}
