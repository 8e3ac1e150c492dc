/*
 * Creates the real-time discovery that matches a storage's handling type. Polling builds
 * PollingRtpDiscovery over the multi-object retriever, and event-based builds
 * EventBasedRtpDiscovery over the single-object retriever. Both share the client factory, log
 * aggregator and discovered handler, and every call returns a new instance.
 */
using jalridex.mdss.alibaba;
using jalridex.mdss.caching;
using jalridex.mdss.discovery.alibabacloud.service;
using System;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class RtpDiscoveryFactory(
    IAlibabaCloudClientFactory alibabaCloudClientFactory,
    IObjectsRetriever objectsRetriever,
    ISingleObjectRetriever singleObjectRetriever,
    IObjectDiscoveredHandler objectDiscoveredHandler,
    ICommonLogAggregator commonLogAggregator)
    : IRtpDiscoveryFactory
{
    /// <summary>
    /// All five dependencies are null-checked at construction, although each created discovery uses
    /// only four of them.
    /// </summary>
    private readonly IAlibabaCloudClientFactory _alibabaCloudClientFactory = alibabaCloudClientFactory ?? throw new ArgumentNullException(nameof(alibabaCloudClientFactory));
    private readonly IObjectsRetriever _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
    private readonly ISingleObjectRetriever _singleObjectRetriever = singleObjectRetriever ?? throw new ArgumentNullException(nameof(singleObjectRetriever));
    private readonly IObjectDiscoveredHandler _objectDiscoveredHandler = objectDiscoveredHandler ?? throw new ArgumentNullException(nameof(objectDiscoveredHandler));
    private readonly ICommonLogAggregator _commonLogAggregator = commonLogAggregator ?? throw new ArgumentNullException(nameof(commonLogAggregator));


    /// <summary>
    /// Any value other than Polling or EventBased throws ArgumentOutOfRangeException, so a new
    /// handling type needs its own arm here.
    /// </summary>
    public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
    {
        return handlingType switch
        {
            RealTimeHandlingTypeMessage.Polling => new PollingRtpDiscovery(_alibabaCloudClientFactory, _objectsRetriever, _commonLogAggregator, _objectDiscoveredHandler),
            RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(_alibabaCloudClientFactory, _singleObjectRetriever, _commonLogAggregator, _objectDiscoveredHandler),
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
        };
    }
}
