using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.microsoft;

namespace jalridex.mdcs.discovery.service
{
    // ReSharper disable once InconsistentNaming
    internal sealed class OneDriveRegularDiscovery: OneDriveDiscovery
    {
        public OneDriveRegularDiscovery(
            IEventBusService eventBus,
            IFileProvider fileProvider,
            IScanProvider scanProvider,
            IOneDriveUserExplorer oneDriveUserExplorer,
            IOneDriveGroupExplorer oneDriveGroupExplorer,
            IOneDriveSiteExplorer oneDriveSiteExplorer,
            IProcessLogService processLogService,
            OneDriveStorage oneDriveStorage,
            IFileIdentityServiceFactory fileIdentityServiceFactory,
            IScanCacheManager scanCacheManager) 
            : base(eventBus, fileProvider, scanProvider, oneDriveUserExplorer, oneDriveGroupExplorer, oneDriveSiteExplorer, processLogService, oneDriveStorage, fileIdentityServiceFactory, scanCacheManager)
        {
        }

        protected override async Task StartDiscoveryProcess(
            Scan scan,
            string groupName = null,
            OneDriveFile oneDriveFile = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var fileDiscoveredHandler = new OneDriveBatchFilesDiscoveredHandler();
            fileDiscoveredHandler.OneDriveBatchFilesDiscoveredEventHandler += OnBatchFilesDiscovered;
            try
            {
                // Only null or empty means a full scan; a whitespace-only name is looked up as a
                // group.
                if (!string.IsNullOrEmpty(groupName))
                {
                    await ProcessFilesOfGroup(
                        groupName, 
                        scan,
                        fileDiscoveredHandler,
                        cancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await ProcessFilesOfRoot(
                        scan,
                        fileDiscoveredHandler,
                        cancellationToken).ConfigureAwait(false);
                }
            }
            finally
            {
                fileDiscoveredHandler.OneDriveBatchFilesDiscoveredEventHandler -= OnBatchFilesDiscovered;
            }
        }

        private async void OnBatchFilesDiscovered(object s, OneDriveBatchFilesDiscoveredHandlerArgs e)
        {
            e.CancellationToken.ThrowIfCancellationRequested();
            // Unlike real-time mode, all files are processed with no date or seen-before filter,
            // in parallel within WhenAllThrottled's limit.
            await e.BatchDriveFiles.WhenAllThrottled(async oneDriveFile =>
            {
                e.CancellationToken.ThrowIfCancellationRequested();

                _ = await CreateFileIdentity(oneDriveFile, e.Scan.StorageId, false, e.CancellationToken).ConfigureAwait(false);
                await ProcessDiscoveredFile(
                    oneDriveFile,
                    e.Scan,
                    e.CancellationToken).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
