/*
 * Real-time strategy that lists files through DiscoverSinceDate with a fixed early date instead of
 * the configured start date, and tags its batches ProcessAllFilesDroppedOnShare. SmbFilesProcessor
 * sends such batches down the regular path, so the files skip the new-identity and start-date
 * checks and are stored and published.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbRtpAllFilesDroppedOnShareStrategy : SmbBatchFilesHandler, ISmbDiscoveryStrategy
{
    private readonly ISmbDiscoveryClient _smbDiscoveryClient;
    private readonly ILogAggregator _smbLogAggregator;

    public SmbRtpAllFilesDroppedOnShareStrategy(ISmbDiscoveryClient smbDiscoveryClient,
        IStorageDiscoveryWorker storageDiscoveryWorker,
        ILogAggregator smbLogAggregator) : base(storageDiscoveryWorker)
    {
        _smbDiscoveryClient = smbDiscoveryClient ?? throw new ArgumentNullException(nameof(smbDiscoveryClient));
        _smbLogAggregator = smbLogAggregator ?? throw new ArgumentNullException(nameof(smbLogAggregator));
    }

    protected override IAsyncEnumerable<SmbFile> Discover(CancellationToken cancellationToken = default)
    {
        // Uses a fixed date, not the storage's NewFilesScanConfig.StartDate that the SMB-service
        // strategy passes.
        var startDate = new DateTime(1900, 1, 1);
        return _smbDiscoveryClient.DiscoverSinceDate(startDate, cancellationToken);
    }

    protected override SmbProcessorInput CreateSmbProcessorInput(Scan scan, IEnumerable<SmbFile> batch, CancellationToken cancellationToken)
    {
        // The aggregator is passed to every batch's input, even though with this tag the processor
        // makes none of its log calls.
        return new SmbRtpDiscoveryProcessorInput(_smbLogAggregator)
        {
            Scan = scan,
            SmbFilesList = batch,
            CancellationToken = cancellationToken,
            SmbRtpProcessingHandlingStrategy = SmbRtpProcessingHandlingStrategy.ProcessAllFilesDroppedOnShare
        };
    }
}
