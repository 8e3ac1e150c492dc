/*
 * Builds the real-time discovery for a handling type. Polling gets a PollingRtpDiscovery that
 * shares this factory's gRPC client factory, objects retriever and handling factory. EventBased
 * gets an EventBasedRtpDiscovery, and any other value throws ArgumentOutOfRangeException.
 */
using jalridex.mdss.grpc.client;

namespace jalridex.mdss.discovery.smb.service;

internal sealed class RtpDiscoveryFactory : IRtpDiscoveryFactory
{
    private readonly IGrpcClientFactory _grpcClientFactory;
    private readonly IObjectsRetriever _objectsRetriever;
    private readonly IDiscoveryHandlingFactory _processingHandlingFactory;

    public RtpDiscoveryFactory(
        IGrpcClientFactory grpcClientFactory,
        IObjectsRetriever objectsRetriever,
        IDiscoveryHandlingFactory processingHandlingFactory)
    {
        _grpcClientFactory = grpcClientFactory ?? throw new ArgumentNullException(nameof(grpcClientFactory));
        _objectsRetriever = objectsRetriever ?? throw new ArgumentNullException(nameof(objectsRetriever));
        _processingHandlingFactory = processingHandlingFactory ?? throw new ArgumentNullException(nameof(processingHandlingFactory));
    }

    /// <summary>
    /// A new instance is returned on each call, so the returned object carries nothing over between
    /// real-time scans.
    /// </summary>
    public IRtpDiscovery CreateRtpDiscovery(RealTimeHandlingTypeMessage handlingType)
    {
        return handlingType switch
        {
            RealTimeHandlingTypeMessage.Polling => new PollingRtpDiscovery(_grpcClientFactory, _objectsRetriever, _processingHandlingFactory),
            RealTimeHandlingTypeMessage.EventBased => new EventBasedRtpDiscovery(),
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType, null)
        };
    }
}
