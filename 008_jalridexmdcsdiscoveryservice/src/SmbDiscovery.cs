/*
 * Provides the shared discovery flow for SMB storages: storage-wide and file discovery both run
 * the abstract StartDiscoveryProcess, which subclasses implement, while webhook discovery is
 * refused. Subclasses call CreateFileIdentity and then ProcessDiscoveredFile for each file.
 * ProcessDiscoveredFile builds a File record, stores it, logs it in two places and publishes a
 * discovery event that carries the storage settings and the file path. GetFileId and
 * AddFileToDatabase come from the base class and can be overridden, so a subclass can reuse an
 * existing record id instead of a new one.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal abstract class SmbDiscovery : StorageDiscovery
{
    protected readonly SmbStorage SmbStorageInfo;

    /// <summary>
    /// Always throws OperationCanceledException. With a cancelled token it comes from
    /// ThrowIfCancellationRequested; otherwise it carries a message naming the unsupported webhook
    /// discovery.
    /// </summary>
    protected override Task StartWebHookObjectDiscovery(Storage storage, Scan scan, WebHookMetadata metadata, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        throw new OperationCanceledException("Smb does not support WebHookObjectDiscovery");
    }

    /// <summary>
    /// Storage and file discovery take the same route here, and the storage argument goes unused
    /// because subclasses read SmbStorageInfo instead.
    /// </summary>
    protected override async Task StartStorageDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await StartDiscoveryProcess(scan, cancellationToken).ConfigureAwait(false);
    }

    protected override async Task StartFileDiscovery(Storage storage, Scan scan, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await StartDiscoveryProcess(scan, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs the subclass's discovery for one scan; both entry points above reach it only after a
    /// cancellation check.
    /// </summary>
    protected abstract Task StartDiscoveryProcess(Scan scan, CancellationToken cancellationToken);

    protected SmbDiscovery(IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider,
        IProcessLogService processLogService, SmbStorage smbStorage,
        IFileIdentityServiceFactory fileIdentityServiceFactory,
        IScanCacheManager scanCacheManager) :
        base(eventBus, fileProvider, scanProvider, processLogService, fileIdentityServiceFactory, scanCacheManager)
    {
        SmbStorageInfo = smbStorage ?? throw new ArgumentNullException(nameof(smbStorage));
    }

    /// <summary>
    /// The steps run in order: the record is saved and logged before the event is published, so the
    /// event's FileId names a stored record, and if the save throws, no event goes out.
    /// </summary>
    protected async Task ProcessDiscoveredFile(SmbFile discoveredFile, Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A subclass can override GetFileId to return an existing database id, so the record is
        // replaced rather than added.
        var fileId = GetFileId();
        var fileEntry = CreateFileEntry(discoveredFile, fileId, scan);

        await AddFileToDatabase(fileEntry, cancellationToken).ConfigureAwait(false);
        await ProcessLogService.LogFileDiscoveredEvent(fileEntry, scan, SmbStorageInfo, cancellationToken).ConfigureAwait(false);
        LogFileDiscovered(fileEntry);

        // The core pool id comes from the storage's scan configuration, not from the scan.
        await PublishFileDiscoveredEvent(fileEntry, SmbStorageInfo.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The new record starts InProgress with default processing details, and DiscoveryStarted is
    /// set to the current UTC time; Created and LastModified are copied from the SMB file.
    /// </summary>
    private static File CreateFileEntry(SmbFile item, string fileId, Scan scan)
    {
        return new File
        {
            Id = fileId,
            ScanId = scan.Id,
            FileOwner = FileOwner.SmbFileOwner(),
            Progress = new Progress(),
            Name = item.Name,
            Path = item.Path,
            Hash = item.Hash,
            Size = item.Size,
            ProcessingState = ProcessingState.InProgress,
            Created = item.CreatedDate,
            LastModified = item.LastModifiedDate,
            DiscoveryStarted = DateTime.UtcNow,
            FileProcessingDetails = FileProcessingDetails.Default,
            FileSource = new SmbFileSource()
        };
    }

    /// <summary>
    /// RetryCount starts at 0, and the download information holds the whole SmbStorage plus the
    /// record's path, so the event carries the share settings along with the file location.
    /// </summary>
    protected override async Task PublishFileDiscoveredEvent(FileBase file, string corePoolId, CancellationToken cancellationToken = default)
    {
        await EventBus.PublishFileDiscoveredEvent(new FileDiscoveredEvent
        {
            FileId = file.Id,
            FileDownloadInformation = new SmbFileDownloadInformation
            {
                SmbStorage = SmbStorageInfo,
                FilePath = file.Path
            },
            RetryCount = 0,
            CorePoolId = corePoolId
        }, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Gets a new SMB identity service from the factory on each call and awaits its
    /// CreateFileIdentity; this wrapper hands no result back to the caller.
    /// </summary>
    protected async Task CreateFileIdentity(SmbFile smbFile, string storageId, bool isFromRealTime, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await FileIdentityServiceFactory.CreateSmbFileIdentityService()
            .CreateFileIdentity(smbFile, storageId, isFromRealTime, cancellationToken).ConfigureAwait(false);
    }
}
