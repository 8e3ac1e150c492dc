/*
 * Base for the Box discovery strategies. Both the storage-wide and the single-file entry points
 * funnel into one abstract StartDiscoveryProcess, which subclasses implement with only the scan
 * and token; the Storage argument is not passed on. Webhook discovery is refused. Discovered files
 * are published as events whose download information combines the storage credentials kept here
 * with each file's owner and parent folder. The Box storage is checked for null once at
 * construction and then shared read-only with subclasses.
 */
namespace jalridex.mdcs.discovery.service;

internal abstract class BoxDiscovery : StorageDiscovery
{
    protected readonly BoxStorage BoxStorageData;

    protected BoxDiscovery(IEventBusService eventBus,
                           IFileProvider fileProvider,
                           IScanProvider scanProvider,
                           IProcessLogService processLogService,
                           BoxStorage boxStorage,
                           IFileIdentityServiceFactory fileIdentityServiceFactory,
                           IScanCacheManager scanCacheManager)
        : base(eventBus,
               fileProvider,
               scanProvider,
               processLogService,
               fileIdentityServiceFactory,
               scanCacheManager)
    {
        BoxStorageData = boxStorage ?? throw new ArgumentNullException(nameof(boxStorage));
    }

    protected abstract Task StartDiscoveryProcess(Scan scan, CancellationToken cancellationToken);

    protected override Task StartWebHookObjectDiscovery(Storage storage, Scan scan, WebHookMetadata metadata, CancellationToken cancellationToken = default)
    {
        // A token that is already cancelled throws here first, with the framework's usual
        // cancellation exception.
        cancellationToken.ThrowIfCancellationRequested();
        // Even with a live token this always throws OperationCanceledException, so webhook
        // discovery can never run for Box.
        throw new OperationCanceledException("Box does not support WebHookObjectDiscovery");
    }

    protected override async Task StartStorageDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The storage parameter is dropped; subclasses read the Box settings from BoxStorageData
        // instead.
        await StartDiscoveryProcess(scan, cancellationToken).ConfigureAwait(false);
    }

    protected override async Task StartFileDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await StartDiscoveryProcess(scan, cancellationToken).ConfigureAwait(false);
    }

    protected override async Task PublishFileDiscoveredEvent(FileBase fileBase, string corePoolId, CancellationToken cancellationToken = default)
    {
        // The cast of FileSource to BoxFileSource throws InvalidCastException for a file not built
        // by the Box converter. RetryCount default means 0.
        await EventBus.PublishFileDiscoveredEvent(new FileDiscoveredEvent
        {
            FileId = fileBase.Id,
            FileDownloadInformation = new BoxFileDownloadInformation
            {
                BoxCredentials = BoxStorageData.StorageCredentials,
                FileId = fileBase.Id,
                UserId = fileBase.FileOwner.UserId,
                ParentId = ((BoxFileSource)fileBase.FileSource).ParentId
            },
            RetryCount = default,
            CorePoolId = corePoolId,
        }, cancellationToken).ConfigureAwait(false);
    }
}
