/*
 * Bus contract for scan-pool management requests, where each callback returns an RPC response that
 * is sent back to the caller. It covers add, update, delete, single and multiple retrieval, and
 * import. It mirrors the scan-instance contract but has no test operation and no publish method.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IScanPoolEventBusService
{
    Task SubscribeToAddScanPoolEvent(Func<AddScanPoolEvent, CancellationToken, Task<AddScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToUpdateScanPoolEvent(Func<UpdateScanPoolEvent, CancellationToken, Task<UpdateScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToDeleteScanPoolEvent(Func<DeleteScanPoolEvent, CancellationToken, Task<DeleteScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetSingleScanPoolEvent(Func<GetSingleScanPoolEvent, CancellationToken, Task<GetSingleScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToGetMultipleScanPoolsEvent(Func<GetMultipleScanPoolsEvent, CancellationToken, Task<GetMultipleScanPoolsRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
    Task SubscribeToImportScanPoolEvent(Func<ImportScanPoolEvent, CancellationToken, Task<ImportScanPoolRpcResponse>> callbackFunction, CancellationToken cancellationToken = default);
}
