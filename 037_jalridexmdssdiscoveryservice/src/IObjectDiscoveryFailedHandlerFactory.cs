/*
 * Returns the failure handler to use for a given ObjectDiscoveryFailedType.
 */
namespace jalridex.mdss.discovery.service;

internal interface IObjectDiscoveryFailedHandlerFactory
{
    IObjectDiscoveryFailedHandler Create(ObjectDiscoveryFailedType objectDiscoveryFailedType);
}
