/*
 * Defines how a finished discovery request is handled for a given scan and workflow, how folder
 * discovery in progress is removed, and which cache options an implementation supplies.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.discovery.service;

/// <summary>
/// Defines the contract for processing different types of storage responses
/// </summary>
internal interface IStorageDiscoveryAlgorithm
{
    internal Task ProcessDiscoveryRequestFinishedInformation(DiscoveryRequestFinishedInformation discoveryRequestFinishedInformation, ScanDto scan, WorkflowDto workflow, CancellationToken cancellationToken);
    internal Task RemoveFolderDiscoveryInProgress(ScanDto scan, DiscoveryRequestFinishedInformation request, WorkflowDto workflow, CancellationToken cancellationToken);
    /// <summary>
    /// This overload takes only the finished event, unlike the one above, which also needs the
    /// scan, the request information and the workflow.
    /// </summary>
    internal Task RemoveFolderDiscoveryInProgress(DiscoveryRequestFinishedEvent discoveryRequestFinishedEvent, CancellationToken cancellationToken);
    internal CacheOptions GetCacheOptions();
}
