/*
 * Runs full OneDrive discovery of one group or the whole root. Batch events raised during the walk
 * each start a task, and the tasks are collected and awaited before the discovery returns. Within
 * a batch, files are handled through WhenAllThrottled; each one gets an identity and is stored and
 * published whether or not it was seen before. Unlike real-time discovery, there is no date
 * filter, and a batch's exceptions are not caught here.
 */
using System.Collections.Concurrent;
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

            // The handler is created for this call only, so events from other scans do not reach
            // it.
            var fileDiscoveredHandler = new OneDriveBatchFilesDiscoveredHandler();
            var batches = new ConcurrentBag<Task>();
            // Each batch task starts at once and is collected in a thread-safe bag, so the walk
            // does not wait for batches to finish.
            EventHandler<OneDriveBatchFilesDiscoveredHandlerArgs> onBatchFilesDiscovered = (_, e) => batches.Add(OnBatchFilesDiscovered(e));
            fileDiscoveredHandler.OneDriveBatchFilesDiscoveredEventHandler += onBatchFilesDiscovered;
            try
            {
                // Only a null or empty name leads to the root scan; a whitespace name is looked up
                // as a group.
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
                // Unsubscribing in finally stops later batch events from starting tasks once the
                // walk has ended or failed.
                fileDiscoveredHandler.OneDriveBatchFilesDiscoveredEventHandler -= onBatchFilesDiscovered;
                // The discovery ends only when the batches already handed on are done, and a
                // batch's failure or cancellation reaches the caller here.
                await Task.WhenAll(batches).ConfigureAwait(false);
            }
        }

        private async Task OnBatchFilesDiscovered(OneDriveBatchFilesDiscoveredHandlerArgs e)
        {
            // When the token is already cancelled the batch task ends cancelled, and this shows up
            // at the WhenAll in StartDiscoveryProcess.
            e.CancellationToken.ThrowIfCancellationRequested();
            await e.BatchDriveFiles.WhenAllThrottled(async oneDriveFile =>
            {
                e.CancellationToken.ThrowIfCancellationRequested();

                // The identity result is ignored, so every file in the batch is stored and
                // published even if it was seen before.
                _ = await CreateFileIdentity(oneDriveFile, e.Scan.StorageId, false, e.CancellationToken).ConfigureAwait(false);
                await ProcessDiscoveredFile(
                    oneDriveFile,
                    e.Scan,
                    e.CancellationToken).ConfigureAwait(false);
            }).ConfigureAwait(false);
        }
    }
}
