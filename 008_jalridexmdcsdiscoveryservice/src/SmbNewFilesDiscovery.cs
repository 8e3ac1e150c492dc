/*
 * Runs a real-time SMB scan. It first lets the base class deal with files that failed or were
 * cancelled during real-time scans, then asks the strategy factory for the real-time strategy
 * chosen by configuration and lets that strategy handle the scan. SMB client errors are rethrown
 * as StorageDiscoveryException naming the storage and scan ids.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbNewFilesDiscovery : SmbDiscovery
{
    private readonly ISmbDiscoveryStrategyFactory _smbDiscoveryStrategyFactory;

    public SmbNewFilesDiscovery(IEventBusService eventBus, IFileProvider fileProvider, IScanProvider scanProvider,
        IProcessLogService processLogService, SmbStorage smbStorage,
        IFileIdentityServiceFactory fileIdentityServiceFactory, ISmbDiscoveryStrategyFactory smbDiscoveryStrategyFactory,
        IScanCacheManager scanCacheManager)
        : base(eventBus, fileProvider, scanProvider, processLogService, smbStorage, fileIdentityServiceFactory, scanCacheManager)
    {
        _smbDiscoveryStrategyFactory = smbDiscoveryStrategyFactory ?? throw new ArgumentNullException(nameof(smbDiscoveryStrategyFactory));
    }

    protected override async Task StartDiscoveryProcess(Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // This step runs before the strategy and outside the try block, so its errors,
        // SmbException included, propagate unwrapped and the strategy does not run.
        await ProcessFailedAndCancelledFilesDuringRtpScan(scan, SmbStorageInfo.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);

        try
        {
            await _smbDiscoveryStrategyFactory.CreateRtpProcessStrategy(SmbStorageInfo).Handle(scan, cancellationToken).ConfigureAwait(false);
        }
        catch (SmbException e)
        {
            // Only SmbException is wrapped; other failures, cancellation included, pass through
            // unchanged.
            throw new StorageDiscoveryException($"Unable to discover files for storageId {SmbStorageInfo.Id} and scan id {scan.Id}", e);
        }
    }
}
