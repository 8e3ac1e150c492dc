/*
 * Runs real-time discovery of new and changed OneDrive files. It first re-handles files that
 * failed or were cancelled during earlier real-time scans, then walks one group or the whole root
 * while subscribed to batch events. Each batch starts a task that is collected and awaited before
 * the discovery ends. Within a batch, files last modified before the configured StartDate are only
 * logged; later ones that are past the cooldown get an identity check, and only files with a new
 * identity are stored and published. Batch errors are logged or ignored rather than raised to the
 * caller.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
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
    internal sealed class OneDriveNewFilesDiscovery: OneDriveDiscovery
    {
        /// <summary>
        /// Kept here as well because the base class keeps its own copy private.
        /// </summary>
        private readonly OneDriveStorage _oneDriveStorage;
        /// <summary>
        /// Messages about skipped files are written only when its ShouldLog returns true for that
        /// message.
        /// </summary>
        private readonly ILogAggregator _oneDriveLogAggregator;

        public OneDriveNewFilesDiscovery(IEventBusService eventBus,
            IFileProvider fileProvider,
            IScanProvider scanProvider,
            IOneDriveUserExplorer oneDriveUserExplorer,
            IOneDriveGroupExplorer oneDriveGroupExplorer,
            IOneDriveSiteExplorer oneDriveSiteExplorer,
            IProcessLogService processLogService,
            ILogAggregator logAggregator,
            OneDriveStorage oneDriveStorage,
            IFileIdentityServiceFactory fileIdentityServiceFactory,
            IScanCacheManager scanCacheManager) 
            : base(eventBus, fileProvider, scanProvider, oneDriveUserExplorer, oneDriveGroupExplorer, oneDriveSiteExplorer, processLogService, oneDriveStorage, fileIdentityServiceFactory, scanCacheManager)
        {
            _oneDriveStorage = oneDriveStorage;
            _oneDriveLogAggregator = logAggregator;
        }

        protected override async Task StartDiscoveryProcess(
            Scan scan,
            string groupName = null,
            OneDriveFile oneDriveFile = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Failed and cancelled files from earlier real-time scans are handled before the new
            // walk starts.
            await ProcessFailedAndCancelledFilesDuringRtpScan(scan, _oneDriveStorage.ScanConfig.CorePoolId, cancellationToken).ConfigureAwait(false);

            var fileDiscoveredHandler = new OneDriveBatchFilesDiscoveredHandler();
            // The bag is thread-safe, so batch events raised from several threads can add their
            // tasks together.
            var batches = new ConcurrentBag<Task>();
            // The batch task is started but not awaited here, so it runs while the explorers keep
            // walking.
            EventHandler<OneDriveBatchFilesDiscoveredHandlerArgs> onBatchFilesDiscovered = (_, e) => batches.Add(OnBatchFilesDiscovered(e));
            fileDiscoveredHandler.OneDriveBatchFilesDiscoveredEventHandler += onBatchFilesDiscovered;
            try
            {
                // A whitespace-only group name counts as no group here and leads to a root scan.
                if (!groupName.IsNullOrWhiteSpace())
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
                // Unsubscribing in finally keeps later batch events from reaching this instance
                // after an error. The discovery ends only when the batches already handed on are done.
                fileDiscoveredHandler.OneDriveBatchFilesDiscoveredEventHandler -= onBatchFilesDiscovered;
                await Task.WhenAll(batches).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Files in a batch run one after another. An exception or cancellation here is logged or
        /// ignored and does not reach StartDiscoveryProcess.
        /// </summary>
        private async Task OnBatchFilesDiscovered(OneDriveBatchFilesDiscoveredHandlerArgs e)
        {
            try
            {
                e.CancellationToken.ThrowIfCancellationRequested();

                var filesCreatedOrModifiedBeforeDiscoveryStarted = GetCreatedAndModifiedFilesBeforeStartingDate(e.BatchDriveFiles);
                foreach (var oneDriveFile in filesCreatedOrModifiedBeforeDiscoveryStarted)
                {
                    // These files are only logged: they are neither stored nor published.
                    LogNotProcessedFile(oneDriveFile);
                }

                // The list is built once so the loop below does not re-run the filter.
                var createdOrModifiedFiles = GetCreatedAndModifiedFilesAfterStartingDate(e.BatchDriveFiles).ToList();
                foreach (var newOneDriveFile in createdOrModifiedFiles)
                {
                    e.CancellationToken.ThrowIfCancellationRequested();

                    // A false result means the identity already existed, and the file is skipped.
                    var isNewFile = await CreateFileIdentity(newOneDriveFile, e.Scan.StorageId, true, e.CancellationToken).ConfigureAwait(false);
                    if (!isNewFile)
                    {
                        LogAlreadyProcessedFile(newOneDriveFile);
                        continue;
                    }

                    try
                    {
                        await ProcessDiscoveredFile(newOneDriveFile, e.Scan, e.CancellationToken).ConfigureAwait(false);
                    }
                    catch
                    {
                        // The identity is removed again, so a later real-time scan stores and
                        // publishes the file instead of taking it as already processed.
                        await FileIdentityServiceFactory.CreateOneDriveFileIdentityService().DeleteFileIdentity(newOneDriveFile, e.Scan.StorageId, true).ConfigureAwait(false);
                        // Rethrowing sends the error to the outer catch, which ends the batch, so
                        // the files after this one in the batch are skipped.
                        throw;
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (System.Exception ex)
            {
                // The whole exception is logged and the batch ends, with the remaining files not
                // processed.
                ServiceLogger.Log(LoggerName.Console, $"Processing of a discovered batch failed: {ex}");
            }
        }

        private void LogAlreadyProcessedFile(IOneDriveFile oneDriveFile)
        {
            var message = $"File {oneDriveFile.File.GetLogInfo()} already processed";
            if (!_oneDriveLogAggregator.ShouldLog(message))
            {
                return;
            }
            ServiceLogger.Log(LoggerName.Console, message);
        }

        private void LogNotProcessedFile(IOneDriveFile oneDriveFile)
        {
            var message =
                $"File {oneDriveFile.File.GetLogInfo()} was added before " +
                $"Real Time Processing started on {_oneDriveStorage.ScanConfig.NewFilesScanConfig.StartDate}";
            if (!_oneDriveLogAggregator.ShouldLog(message))
            {
                return;
            }
            ServiceLogger.Log(LoggerName.Console, message);
        }
        
        // only return new files or files that have been modified. Files that are created and modified after Started Both get scanned.
        private IEnumerable<OneDriveFile> GetCreatedAndModifiedFilesAfterStartingDate(IEnumerable<OneDriveFile> batchDriveFiles)
        {
            // A null LastModifiedDateTime makes the lifted comparison false, so the cast to
            // DateTimeOffset after && is reached only with a value. A file at or after StartDate
            // that has not yet passed the cooldown is in neither list this time, so it is neither
            // processed nor logged.
            return batchDriveFiles.Where(o => o.DriveItem.LastModifiedDateTime >= _oneDriveStorage.ScanConfig.NewFilesScanConfig.StartDate &&
                                              DateTimeHelper.CooldownHasPassed(System.DateTime.UtcNow, ((System.DateTimeOffset)o.DriveItem.LastModifiedDateTime).UtcDateTime, 10));
        }
        private IEnumerable<OneDriveFile> GetCreatedAndModifiedFilesBeforeStartingDate(IEnumerable<OneDriveFile> batchDriveFiles)
        {
            // A file with no modification time falls in neither list. A file modified exactly at
            // StartDate goes to the other list, since this one uses a strict less-than.
            return batchDriveFiles.Where(o => o.DriveItem.LastModifiedDateTime != null && o.DriveItem.LastModifiedDateTime < _oneDriveStorage.ScanConfig.NewFilesScanConfig.StartDate);
        }
    }
}
