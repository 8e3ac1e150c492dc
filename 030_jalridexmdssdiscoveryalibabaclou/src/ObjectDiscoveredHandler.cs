/*
 * Reports the outcome of discovering single objects to the event bus. For a found object, it
 * builds the object information from the OSS summary and presigns a download URL for the object's
 * path in the storage's bucket. It then publishes a finished event at the scan's priority, and any
 * failure on the way is rethrown as ObjectDiscoveryException. For a failed object it publishes a
 * failed event directly and lets errors propagate.
 */
using jalridex.mdcs.common;
using jalridex.mdss.alibaba;
using Aliyun.OSS;

namespace jalridex.mdss.discovery.alibabacloud.service;

internal sealed class ObjectDiscoveredHandler
    : IObjectDiscoveredHandler
{
    private readonly IEventBusService _eventBusService;
    private readonly IObjectEntryHandler _objectEntryHandler;
    private readonly IPresignedUrlService _alibabaCloudPresignedUrlService;

    public ObjectDiscoveredHandler(IEventBusService eventBusService, IObjectEntryHandler objectEntryHandler, IPresignedUrlService alibabaCloudPresignedUrlService)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _objectEntryHandler = objectEntryHandler ?? throw new ArgumentNullException(nameof(objectEntryHandler));
        _alibabaCloudPresignedUrlService = alibabaCloudPresignedUrlService ?? throw new ArgumentNullException(nameof(alibabaCloudPresignedUrlService));
    }

    /// <summary>
    /// objectId is handed unchanged to CreateObjectInformation, so null stays null.
    /// </summary>
    public async Task HandleObjectDiscoveryFinished(OssObjectSummary alibabaObject, 
        AlibabaCloudStorageMessage storageMessage,
        ScanMessage scanMessage, 
        ObjectDiscoveryType objectDiscoveryType,
        string? objectId = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The catch also covers an OperationCanceledException raised after the first check. A
        // cancellation during presigning or publishing therefore reaches the caller as
        // ObjectDiscoveryException.
        try
        {
            var objectInformation = _objectEntryHandler.CreateObjectInformation(alibabaObject, scanMessage.Id, objectId);
            // The URL is requested for objectInformation.Path, which holds the full object key
            // rather than just the file name.
            var downloadObjectInformation =
                new RestDownloadObjectInformation(await _alibabaCloudPresignedUrlService.GeneratePreSignedUrl(storageMessage.AlibabaCloudCredentials,
                    storageMessage.AlibabaCloudSource.BucketName, objectInformation.Path).ConfigureAwait(false), objectInformation.Size);

            // The priority comes from the scan message, and null is passed for the scan process
            // flow.
            await _eventBusService.PublishObjectDiscoveryFinishedEvent(
                    new ObjectDiscoveryFinishedEvent(scanMessage.Id, objectInformation, downloadObjectInformation, objectDiscoveryType) { MessagePriority = scanMessage.Priority }, null, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            throw new ObjectDiscoveryException(
                "Unable to handle discovered object",
                exception);
        }
    }

    public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage,
        ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation,
        ObjectDiscoveryFailedType objectDiscoveryFailedType,
        string reason,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The failed event is built without setting MessagePriority, and exceptions from
        // publishing are not wrapped.
        await _eventBusService.PublishObjectDiscoveryFailedEvent(new ObjectDiscoveryFailedEvent(scanMessage.Id,
                objectDiscoveryFailedInformation, objectDiscoveryFailedType: objectDiscoveryFailedType, failedReason: reason), cancellationToken)
            .ConfigureAwait(false);
    }
}
