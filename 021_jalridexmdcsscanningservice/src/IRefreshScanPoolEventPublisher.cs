/*
 * Publishes a refresh event naming a scan pool and whether that pool was added, deleted or
 * updated.
 */
namespace jalridex.mdcs.scanning.service;

internal interface IRefreshScanPoolEventPublisher
{
    Task PublishRefreshScanPoolEvent(string scanPoolId, ScanPoolActionType scanPoolActionType, CancellationToken cancellationToken = default);
}
