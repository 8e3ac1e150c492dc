/*
 * Builds cached providers for workflows and for scan-workflow snapshots from repositories and a
 * cache service factory. These dependencies are injected once and checked for null at
 * construction. Each Create call returns a new provider instance, and every provider built by one
 * factory shares those same injected dependencies.
 */
using System;
using jalridex.mdss.caching;

namespace jalridex.mdss.workflowmanager.service;

internal sealed class CachedProviderFactory : ICachedProviderFactory
{
    private readonly IWorkflowRepository _workflowRepository;
    private readonly IScanWorkflowSnapshotRepository _scanWorkflowSnapshotRepository;
    private readonly ICacheServiceFactory _cacheServiceFactory;

    public CachedProviderFactory(
        IWorkflowRepository workflowRepository,
        IScanWorkflowSnapshotRepository scanWorkflowSnapshotRepository,
        ICacheServiceFactory cacheServiceFactory)
    {
        _workflowRepository = workflowRepository ?? throw new ArgumentNullException(nameof(workflowRepository));
        _scanWorkflowSnapshotRepository = scanWorkflowSnapshotRepository ?? throw new ArgumentNullException(nameof(scanWorkflowSnapshotRepository));
        _cacheServiceFactory = cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory));
    }

    /// <summary>
    /// Pairs the workflow repository with the cache factory; providers are not reused between
    /// calls.
    /// </summary>
    public IExtendedCachedProvider<WorkflowCacheDto, Workflow> CreateWorkflowCachedProvider()
    {
        return new WorkflowCachedProvider(_workflowRepository, _cacheServiceFactory);
    }

    public IExtendedCachedProvider<ScanWorkflowSnapshotCacheDto, ScanWorkflowSnapshot>
        CreateScanWorkflowSnapshotCachedProvider()
    {
        // Follows the same pattern for snapshots, using the snapshot repository.
        return new ScanWorkflowSnapshotCachedProvider(_scanWorkflowSnapshotRepository, _cacheServiceFactory);
    }
}
