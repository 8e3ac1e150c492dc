/*
 * Creates the cached providers for workflows and for scan workflow snapshots, each pairing a cache
 * DTO with its domain type.
 */
namespace jalridex.mdss.workflowmanager.service;

internal interface ICachedProviderFactory
{
    IExtendedCachedProvider<WorkflowCacheDto, Workflow> CreateWorkflowCachedProvider();

    IExtendedCachedProvider<ScanWorkflowSnapshotCacheDto, ScanWorkflowSnapshot> CreateScanWorkflowSnapshotCachedProvider();
}
