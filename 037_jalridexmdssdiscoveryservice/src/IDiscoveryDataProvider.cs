/*
 * Loads the DiscoveryData for one scan, looked up by its scan id string.
 */
using MediatR;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.optel;
using Serilog;

namespace jalridex.mdss.discovery.service;

internal interface IDiscoveryDataProvider
{
    internal Task<DiscoveryData> GetDiscoveryData(string scanId, CancellationToken cancellationToken);
}
