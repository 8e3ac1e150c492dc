/*
 * Real-time strategy that lists all files through the client's Discover and tags each batch
 * ProcessFileOnDiscoveryService. With that tag SmbFilesProcessor takes the real-time path, so only
 * files with a new identity that are not older than the configured start date get stored and
 * published. The date filtering happens in the processor, not in the listing.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbRtpFilesOnDiscoveryServiceStrategy : SmbBatchFilesHandler, ISmbDiscoveryStrategy
{
    private readonly ISmbDiscoveryClient _smbDiscoveryClient;
    private readonly ILogAggregator _smbLogAggregator;

    public SmbRtpFilesOnDiscoveryServiceStrategy(ISmbDiscoveryClient smbDiscoveryClient,
        IStorageDiscoveryWorker storageDiscoveryWorker,
        ILogAggregator smbLogAggregator) : base(storageDiscoveryWorker)
    {
        _smbDiscoveryClient = smbDiscoveryClient ?? throw new ArgumentNullException(nameof(smbDiscoveryClient));
        _smbLogAggregator = smbLogAggregator ?? throw new ArgumentNullException(nameof(smbLogAggregator));
    }

    protected override IAsyncEnumerable<SmbFile> Discover(CancellationToken cancellationToken = default)
    {
        // Unlike the SMB-service strategy, this one passes no since date to the client.
        return _smbDiscoveryClient.Discover(cancellationToken);
    }

    protected override SmbProcessorInput CreateSmbProcessorInput(Scan scan, IEnumerable<SmbFile> batch, CancellationToken cancellationToken)
    {
        return new SmbRtpDiscoveryProcessorInput(_smbLogAggregator)
        {
            Scan = scan,
            SmbFilesList = batch,
            CancellationToken = cancellationToken,
            SmbRtpProcessingHandlingStrategy = SmbRtpProcessingHandlingStrategy.ProcessFileOnDiscoveryService
        };
    }
}
