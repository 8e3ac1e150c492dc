/*
 * Chooses scan instances for objects within one scan pool. Its candidates come from
 * InitializeScanInstancesList or from the asynchronous LoadScanInstancesList.
 * GetNextHealthyScanInstance takes a caller-supplied health check that is applied to candidates.
 * Both selectors are declared nullable, so callers must handle receiving no instance. Other
 * members mark an instance unavailable and report whether all instances are unavailable or enough
 * of them are healthy.
 */
namespace jalridex.mdcs.scanning.service;

public interface IScanPoolLoadBalancer
{
    Task<ScanInstanceDto?> GetNextAvailableScanInstance(string objectId, CancellationToken cancellationToken = default);
    Task<ScanInstanceDto?> GetNextHealthyScanInstance(string objectId, Func<ScanInstanceDto, CancellationToken, Task<GetScanInstanceHealthStatusQueryPipelineResponse>> healthCheckFunc, CancellationToken cancellationToken = default);
    void InitializeScanInstancesList(IEnumerable<ScanInstanceDto> scanInstances);
    Task MakeScanInstanceUnavailable(string scanInstanceId, CancellationToken cancellationToken = default);
    Task<bool> AllScanInstancesAreUnavailable(CancellationToken cancellationToken = default);
    Task<bool> AreScanInstancesAboveHealthThreshold(Func<ScanInstanceDto, CancellationToken, Task<GetScanInstanceHealthStatusQueryPipelineResponse>> healthCheckFunc, int healthyPercentThreshold, CancellationToken cancellationToken = default);
    Task LoadScanInstancesList(IEnumerable<ScanInstanceDto> scanInstances, CancellationToken cancellationToken = default);
}
