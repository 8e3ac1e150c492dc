/*
 * Publishes per-object discovery outcomes for Amazon SDK storage. For a found S3 object it builds
 * object information from the listing entry and presigns a download URL for the object's path in
 * the storage's bucket. It then publishes the finished event with both. A failure publishes a
 * failed event with the caller's reason, and both paths take tenant and priority from the scan
 * message.
 */
using Amazon.S3.Model;
using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdss.discovery;

namespace jalridex.mdss.discovery.amazonsdk.service;

internal sealed class ObjectDiscoveredHandler : IObjectDiscoveredHandler
{
    private readonly IObjectEntryHandler _amazonSdkObjectEntryHandler;
    private readonly IEventBusService _eventBusService;
    private readonly IPresignedUrlService _presignedUrlService;

    public ObjectDiscoveredHandler(
        IObjectEntryHandler amazonSdkObjectEntryHandler,
        IEventBusService eventBusService,
        IPresignedUrlService presignedUrlService)
    {
        _amazonSdkObjectEntryHandler = amazonSdkObjectEntryHandler ?? throw new ArgumentNullException(nameof(amazonSdkObjectEntryHandler));
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _presignedUrlService = presignedUrlService ?? throw new ArgumentNullException(nameof(presignedUrlService));
    }

    public async Task HandleObjectDiscoveryFinished(S3Object discoveredObject, AmazonSdkStorageMessage storageMessage, ScanMessage scanMessage,
        ObjectDiscoveryType objectDiscoveryType, string? objectId = null, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Any failure in building, presigning or publishing, including cancellation during the URL
        // request, is rethrown as ObjectDiscoveryException. If building or presigning fails,
        // nothing is published for the object.
        try
        {
            var objectInformation = _amazonSdkObjectEntryHandler.CreateObjectInformation(discoveredObject, scanMessage.Id, objectId);
            // The URL is presigned for Path, the full key rather than the file name, and the
            // download size is the listing's Size.
            var downloadInformation = new RestDownloadObjectInformation(
                await _presignedUrlService.GeneratePreSignedUrl(storageMessage.AmazonSdkCredentials, storageMessage.AmazonSdkSource.BucketName, objectInformation.Path, cancellationToken)
                    .ConfigureAwait(false), objectInformation.Size);

            await _eventBusService.PublishObjectDiscoveryFinishedEvent(
                new ObjectDiscoveryFinishedEvent(scanMessage.Id, objectInformation, downloadInformation, objectDiscoveryType) { TenantId = scanMessage.TenantId!, MessagePriority = scanMessage.Priority }, null, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            throw new ObjectDiscoveryException("Unable to handle discovered object", e);
        }
    }

    public async Task HandleObjectDiscoveryFailed(ScanMessage scanMessage,
        ObjectDiscoveryFailedInformation objectDiscoveryFailedInformation, ObjectDiscoveryFailedType objectDiscoveryFailedType, string reason,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Unlike the finished path, failures here are not wrapped and propagate as thrown by the
        // bus.
        await _eventBusService.PublishObjectDiscoveryFailedEvent(
            new ObjectDiscoveryFailedEvent(scanMessage.Id, objectDiscoveryFailedInformation, objectDiscoveryFailedType, reason) { TenantId = scanMessage.TenantId!, MessagePriority = scanMessage.Priority }, cancellationToken).ConfigureAwait(false);
    }
}
