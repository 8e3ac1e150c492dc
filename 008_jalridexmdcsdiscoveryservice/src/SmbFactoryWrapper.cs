/*
 * Maps each of the three discovery kinds that StorageHandler asks for (regular, real-time and
 * single-file) to the matching SMB discovery built by ISmbDiscoveryFactory. Each method casts its
 * Storage to SmbStorage, and the single-file method also casts its details to
 * SmbFileDiscoveryDetails, so a non-SMB argument throws InvalidCastException. The cancellation
 * token is not used.
 */
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbFactoryWrapper : StorageHandler
{
    private readonly ISmbDiscoveryFactory _smbDiscoveryFactory;

    public SmbFactoryWrapper(ISmbDiscoveryFactory smbDiscoveryFactory)
    {
        _smbDiscoveryFactory = smbDiscoveryFactory ?? throw new ArgumentNullException(nameof(smbDiscoveryFactory));
    }

    protected override IStorageDiscovery CreateRegularDiscovery(Storage storage, CancellationToken cancellationToken = default)
    {
        return _smbDiscoveryFactory.CreateSmbRegularDiscovery((SmbStorage)storage);
    }

    protected override IStorageDiscovery CreateRealTimeDiscovery(Storage storage, CancellationToken cancellationToken = default)
    {
        // Real-time scans are served by the new-files discovery.
        return _smbDiscoveryFactory.CreateSmbNewFilesDiscovery((SmbStorage)storage);
    }

    protected override IStorageDiscovery CreateProcessAFileDiscovery(Storage storage,
        FileDiscoveryDetails discoveryDetails, CancellationToken cancellationToken = default)
    {
        return _smbDiscoveryFactory.CreateSmbProcessFileDiscovery((SmbStorage)storage, (SmbFileDiscoveryDetails)discoveryDetails);
    }
}
