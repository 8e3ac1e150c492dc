/*
 * Reprocesses one known SMB file whose database id is given in the discovery details. It registers
 * the file's identity as non-real-time, then uses the shared ProcessDiscoveredFile. The id and
 * save steps of that flow are overridden here, so the existing record is replaced under its old id
 * instead of a new record being added.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbProcessFileDiscovery : SmbDiscovery
{
    private readonly SmbFileDiscoveryDetails _smbFileDetails;

    public SmbProcessFileDiscovery(IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider,
        IProcessLogService processLogService, SmbFileDiscoveryDetails smbFileDetails, SmbStorage smbStorage,
        IFileIdentityServiceFactory fileIdentityServiceFactory, IScanCacheManager scanCacheManager) : base(eventBus,
        fileProvider, scanProvider, processLogService, smbStorage, fileIdentityServiceFactory, scanCacheManager)
    {
        _smbFileDetails = smbFileDetails ?? throw new ArgumentNullException(nameof(smbFileDetails));
    }

    protected override async Task StartDiscoveryProcess(Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The identity result is not checked, so the file is processed even if it is already
        // registered; false marks it as not coming from real-time discovery.
        await CreateFileIdentity(_smbFileDetails.File, scan.StorageId, false, cancellationToken).ConfigureAwait(false);
        await ProcessDiscoveredFile(_smbFileDetails.File, scan, cancellationToken).ConfigureAwait(false);
    }

    protected override async Task AddFileToDatabase(File file, CancellationToken cancellationToken)
    {
        // Replace the file entry with the new one
        await FileProvider.Replace(_smbFileDetails.DbFileId, file, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Returning DbFileId keeps the event's FileId equal to the id of the replaced record.
    /// </summary>
    protected override string GetFileId()
    {
        return _smbFileDetails.DbFileId;
    }
}
