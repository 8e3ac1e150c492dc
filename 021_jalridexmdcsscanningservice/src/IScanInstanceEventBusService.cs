/*
 * Bus contract for scan-instance management requests. Each subscription registers a callback whose
 * returned RPC response goes back to the requester, so these are request-response handlers rather
 * than one-way listeners. The operations cover add, update, delete, test, single and multiple
 * retrieval, and import. The one publish method announces an updated scan instance.
 */
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.scanning.service;

internal interface IScanInstanceEventBusService
{
    Task SubscribeToAddScanInstanceEvent(Func<AddScanInstanceEvent, CancellationToken, Task<AddScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateScanInstanceEvent(Func<UpdateScanInstanceEvent, CancellationToken, Task<UpdateScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteScanInstanceEvent(Func<DeleteScanInstanceEvent, CancellationToken, Task<DeleteScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    /// <summary>
    /// Unlike the other callbacks, the test callback returns the base RpcResponse type rather than
    /// an operation-specific one.
    /// </summary>
    Task SubscribeToTestScanInstanceEvent(Func<TestScanInstanceEvent, CancellationToken, Task<RpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetSingleScanInstanceEvent(Func<GetSingleScanInstanceEvent, CancellationToken, Task<GetSingleScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetMultipleScanInstancesEvent(Func<GetMultipleScanInstancesEvent, CancellationToken, Task<GetMultipleScanInstancesRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportScanInstanceEvent(Func<ImportScanInstanceEvent, CancellationToken, Task<ImportScanInstanceRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task PublishScanInstanceUpdatedEvent(ScanInstanceUpdatedEvent message, CancellationToken cancellationToken = default);
}
