/*
 * Real-time strategy that asks the SMB client for files since the storage's configured new-files
 * start date and tags each batch ProcessFileOnSmbService. The processor still runs the real-time
 * path on these batches, so the identity check and the processor's own start-date test apply on
 * top of the date passed to the client.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbRtpFilesOnSmbServiceStrategy : SmbBatchFilesHandler, ISmbDiscoveryStrategy
{
    private readonly ILogAggregator _smbLogAggregator;
    private readonly SmbStorage _smbStorageInfo;
    private readonly ISmbDiscoveryClient _smbDiscoveryClient;

    public SmbRtpFilesOnSmbServiceStrategy(ISmbDiscoveryClient smbDiscoveryClient,
        IStorageDiscoveryWorker storageDiscoveryWorker,
        ILogAggregator smbLogAggregator,
        SmbStorage smbStorage) : base(storageDiscoveryWorker)
    {
        _smbDiscoveryClient = smbDiscoveryClient ?? throw new ArgumentNullException(nameof(smbDiscoveryClient));
        _smbStorageInfo = smbStorage ?? throw new ArgumentNullException(nameof(smbStorage));
        _smbLogAggregator = smbLogAggregator ?? throw new ArgumentNullException(nameof(smbLogAggregator));
    }

    protected override IAsyncEnumerable<SmbFile> Discover(CancellationToken cancellationToken = default)
    {
        // The start date is read from the storage each time Discover is called. The factory gives
        // the processor the same storage, so this date matches the one IsFileAddedBeforeRtpStarted
        // compares against.
        return _smbDiscoveryClient.DiscoverSinceDate(_smbStorageInfo.ScanConfig.NewFilesScanConfig.StartDate, cancellationToken);
    }

    protected override SmbProcessorInput CreateSmbProcessorInput(Scan scan, IEnumerable<SmbFile> batch, CancellationToken cancellationToken)
    {
        // This tag differs from the discovery-service strategy's, yet both lead to the same
        // real-time path in the processor.
        return new SmbRtpDiscoveryProcessorInput(_smbLogAggregator)
        {
            Scan = scan,
            SmbFilesList = batch,
            CancellationToken = cancellationToken,
            SmbRtpProcessingHandlingStrategy = SmbRtpProcessingHandlingStrategy.ProcessFileOnSmbService
        };
    }
}
