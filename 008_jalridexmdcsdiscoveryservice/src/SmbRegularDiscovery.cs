/*
 * Runs a full, non-real-time SMB scan by asking the strategy factory for the regular strategy and
 * letting it handle the scan. SMB client errors become a StorageDiscoveryException naming the
 * storage id.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbRegularDiscovery : SmbDiscovery
{
    private readonly ISmbDiscoveryStrategyFactory _smbDiscoveryStrategyFactory;

    public SmbRegularDiscovery(IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider,
        IProcessLogService processLogService, SmbStorage smbStorage,
        IFileIdentityServiceFactory fileIdentityServiceFactory, ISmbDiscoveryStrategyFactory smbDiscoveryStrategyFactory, IScanCacheManager scanCacheManager)
        : base(eventBus, fileProvider, scanProvider, processLogService, smbStorage, fileIdentityServiceFactory, scanCacheManager)
    {
        _smbDiscoveryStrategyFactory = smbDiscoveryStrategyFactory ?? throw new ArgumentNullException(nameof(smbDiscoveryStrategyFactory));
    }

    protected override async Task StartDiscoveryProcess(Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Each scan creates a new strategy, and with it a new SMB client.
            await _smbDiscoveryStrategyFactory.CreateRegularProcessStrategy(SmbStorageInfo).Handle(scan, cancellationToken).ConfigureAwait(false);
        }
        catch (SmbException e)
        {
            // Unlike in the real-time discovery, the message names only the scan's storage id, not
            // the scan id; other exceptions are not wrapped.
            throw new StorageDiscoveryException($"Unable to discover files for storageId {scan.StorageId}", e);
        }
    }
}
