/*
 * Builds the strategy object that runs one SMB discovery. Each call creates a new discovery client
 * for the storage and wraps a storage-specific items processor in a new StorageDiscoveryWorker.
 * The real-time variant also makes a log aggregator named "smbRtpLog" and picks one of three
 * strategies from an environment setting. The regular variant always returns
 * SmbRegularFilesStrategy.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using jalridex.mdcs.smb.client;

namespace jalridex.mdcs.discovery.service;

internal sealed class SmbDiscoveryStrategyFactory : ISmbDiscoveryStrategyFactory
{
    private readonly IItemsProcessorFactory _itemsProcessorFactory;
    private readonly ILogAggregatorFactory _logAggregatorFactory;
    private readonly ISmbClientFactory _smbClientFactory;

    public SmbDiscoveryStrategyFactory(ISmbClientFactory smbClientFactory, IItemsProcessorFactory smbFilesProcessorFactory,
        ILogAggregatorFactory logAggregatorFactory)
    {
        _smbClientFactory = smbClientFactory ?? throw new ArgumentNullException(nameof(smbClientFactory));
        _itemsProcessorFactory = smbFilesProcessorFactory ?? throw new ArgumentNullException(nameof(smbFilesProcessorFactory));
        _logAggregatorFactory = logAggregatorFactory ?? throw new ArgumentNullException(nameof(logAggregatorFactory));
    }

    public ISmbDiscoveryStrategy CreateRtpProcessStrategy(SmbStorage smbStorage)
    {
        var smbDiscoveryClient = _smbClientFactory.CreateSmbDiscoveryClient(smbStorage);
        var storageDiscoveryWorker = new StorageDiscoveryWorker(_itemsProcessorFactory.Create(smbStorage));
        var logAggregator = _logAggregatorFactory.CreateLogAggregator("smbRtpLog");

        // Any value other than the three handled ones throws ArgumentOutOfRangeException, so a
        // misconfigured setting fails each real-time scan when the strategy is created. By then
        // the client, worker and aggregator have already been built.
        return EnvironmentVariable.SmbRtpProcessingHandlingEnv switch
        {
            SmbRtpProcessingHandlingStrategy.ProcessFileOnDiscoveryService => new SmbRtpFilesOnDiscoveryServiceStrategy(smbDiscoveryClient, storageDiscoveryWorker, logAggregator),
            SmbRtpProcessingHandlingStrategy.ProcessFileOnSmbService => new SmbRtpFilesOnSmbServiceStrategy(smbDiscoveryClient, storageDiscoveryWorker, logAggregator, smbStorage),
            SmbRtpProcessingHandlingStrategy.ProcessAllFilesDroppedOnShare => new SmbRtpAllFilesDroppedOnShareStrategy(smbDiscoveryClient, storageDiscoveryWorker, logAggregator),
            _ => throw new ArgumentOutOfRangeException(nameof(EnvironmentVariable.SmbRtpProcessingHandlingEnv))
        };
    }

    /// <summary>
    /// Needs no log aggregator, because the regular strategy produces regular inputs, and their
    /// files never reach the real-time logging calls.
    /// </summary>
    public ISmbDiscoveryStrategy CreateRegularProcessStrategy(SmbStorage smbStorage)
    {
        var smbDiscoveryClient = _smbClientFactory.CreateSmbDiscoveryClient(smbStorage);
        var storageDiscoveryWorker = new StorageDiscoveryWorker(_itemsProcessorFactory.Create(smbStorage));

        return new SmbRegularFilesStrategy(smbDiscoveryClient, storageDiscoveryWorker);
    }
}
