/*
 * A single factory that hands out the updaters used when a scan configuration changes. It holds
 * the scan provider, the stop command and the storage provider, and passes each one only to the
 * updater that needs it. Every call builds a new updater.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Joins the two factory interfaces so that one instance serves both.
    /// </summary>
    internal interface IScanConfigUpdaterFactory : INewFilesScanConfigUpdaterFactory, IPostActionsUpdatersFactory
    {
    }

    /// <summary>
    /// The new-files updater stops the storage's real-time scan through the given stop command when
    /// it is disabled; the move/delete updater checks move destinations against the stored storages.
    /// </summary>
    internal sealed class ScanConfigUpdaterFactory : IScanConfigUpdaterFactory
    {
        private readonly IScanProvider _scanProvider;
        private readonly IStopScanCommand _stopScanCommand;
        private readonly IStorageProvider _storageProvider;

        public ScanConfigUpdaterFactory(IScanProvider scanProvider, IStopScanCommand stopScanCommand, IStorageProvider storageProvider)
        {
            _scanProvider = scanProvider ?? throw new System.ArgumentNullException(nameof(scanProvider));
            _stopScanCommand = stopScanCommand ?? throw new System.ArgumentNullException(nameof(stopScanCommand));
            _storageProvider = storageProvider ?? throw new System.ArgumentNullException(nameof(storageProvider));
        }

        /// <summary>
        /// Each updater is bound to one storage id and to the configuration it starts from, so it
        /// is not shared between storages.
        /// </summary>
        public INewFilesScanConfigUpdater CreateNewFilesScanConfigUpdater(string storageId, NewFilesScanConfig initialNewFilesScanConfig) =>
            new NewFilesScanConfigUpdater(initialNewFilesScanConfig, storageId, _scanProvider, _stopScanCommand);

        public IDeepCdrConfigUpdater CreateDeepCdrConfigUpdater() => new DeepCdrConfigUpdater();

        public IFileTaggingConfigUpdater CreateFileTaggingConfigUpdater() => new FileTaggingConfigUpdater();

        public IMoveDeleteConfigUpdater CreateMoveDeleteConfigUpdater() => new MoveDeleteConfigUpdater(_storageProvider);
    }
}
