/*
 * Builds the real-time discovery strategy for a handling type, and each call returns a new
 * instance. Polling uses the objects retriever to list objects. Event-based handling uses the
 * single-object retriever to fetch the objects that events name. Both strategies share the client
 * factory, the discovered-object handler and the log aggregator. The constructor rejects any null
 * dependency.
 */
using System;
using jalridex.mdcs.amazon;
using jalridex.mdss.caching;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class RtpDiscoveryFactory : IRtpDiscoveryFactory
{
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IAmazonClientFactory _amazonClientFactory;
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler;
    private readonly ISingleObjectRetriever _singleObjectRetriever;
    private readonly ICommonLogAggregator _commonLogAggregator;

    public RtpDiscoveryFactory(IObjectsRetriever objectsRetriever,
        IAmazonClientFactory amazonClientFactory,
        IObjectDiscoveredHandler objectDiscoveredHandler,
        ISingleObjectRetriever singleObjectRetriever,
        ICommonLogAggregator commonLogAggregator)
    {
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _amazonClientFactory = amazonClientFactory ?? throw new ArgumentNullException(nameof(amazonClientFactory));
        _objectDiscoveredHandler = objectDiscoveredHandler ??
                                   throw new ArgumentNullException(nameof(objectDiscoveredHandler));
        _singleObjectRetriever =
            singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
        _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));
    }

    public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
    {
        return handlingType switch
        {
            RealTimeHandlingTypeMessage.Polling => new PollingRtpDiscovery(_amazonClientFactory,
                _objectsRetriever, _objectDiscoveredHandler, _commonLogAggregator),
            RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(_amazonClientFactory,
                _singleObjectRetriever, _objectDiscoveredHandler, _commonLogAggregator),
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
        };
    }
}
