/*
 * Returns the finish handler to use for a given ObjectDiscoveryType.
 */
namespace jalridex.mdss.discovery.service;

internal interface IObjectDiscoveryFinishedHandlerFactory
{
    IObjectDiscoveryFinishedHandler Create(ObjectDiscoveryType objectDiscoveryType);
}
