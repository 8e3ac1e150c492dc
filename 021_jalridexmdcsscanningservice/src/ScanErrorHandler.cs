/*
 * Decides what happens after an object scan fails. Once the event has reached two retries, it
 * records the exception on the file, writes a failed-scan process log entry, publishes an
 * ObjectScannedEvent and logs an error. Otherwise it increments the retry count, resets the file's
 * upload and scan progress, waits the configured delay and republishes. The retry count lives on
 * the ObjectDiscoveredEvent itself, so it travels with the republished event. A CoreScanException
 * or TimeoutException is sent on as a MetaDefender Core unavailable event wrapping that discovered
 * event. Any other exception republishes the discovered event directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using jalridex.mdcs.scanning;

namespace jalridex.mdcs.scanning.service
{
    internal sealed class ScanErrorHandler : IScanErrorHandler
    {
        public ScanErrorHandler(IFileProvider fileProvider, IEventBusService eventBusService, IProcessLogService processLogService)
        {
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
            _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
            _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
        }

        public async Task RetryScanAsync(RetryObjectScanningData retryObjectScanningData, CancellationToken cancellationToken = default)
        {
            // Checked before any file update, log entry or publish, so a call that is already
            // cancelled has no side effects.
            cancellationToken.ThrowIfCancellationRequested();

            TemplateLog objectLogData = retryObjectScanningData.ScanningData.File.GetLogInfo();
            TemplateLog scanLogData = retryObjectScanningData.ScanningData.Scan.GetLogInfo();
            TemplateLog storageLogData = retryObjectScanningData.ScanningData.Storage.GetLogInfo();

            ObjectDiscoveredEvent objectDiscoveredEvent = retryObjectScanningData.ObjectReadyForScanEvent.ObjectDiscoveredEvent;
            // Combined with the increment below, an event starting at 0 is republished twice
            // (counts 1 and 2), and the next failure takes this branch and stops retrying.
            if (objectDiscoveredEvent.RetryCount >= 2)
            {
                await _fileProvider.Update((retryObjectScanningData.ScanningData.File).Id, FileUpdateDefinitions.FileScanExceptionDetailsUpdateDefinition(retryObjectScanningData.Exception), cancellationToken).ConfigureAwait(false);

                await _processLogService.LogObjectScannedFailed(retryObjectScanningData.ScanningData.File, retryObjectScanningData.ScanningData.Scan, retryObjectScanningData.ScanningData.Storage, cancellationToken).ConfigureAwait(false);

                await _eventBusService.PublishObjectScannedEvent(new ObjectScannedEvent
                {
                    ObjectId = retryObjectScanningData.ScanningData.File.Id,
                    MetaDefenderCoreId = retryObjectScanningData.ObjectReadyForScanEvent.MetaDefenderCoreId
                }, cancellationToken)
                    .ConfigureAwait(false);

                // The arguments are the three templates' data objects joined in the same order as
                // the templates, so the placeholders line up with their values.
                Log.Error(retryObjectScanningData.Exception, "Object scan retry (Retry Over):\n Object" + objectLogData.Template + "\n Scan" + scanLogData.Template + "\n Storage" + storageLogData.Template, ((IEnumerable<object>)objectLogData.DataObjects).Concat(scanLogData.DataObjects).Concat(storageLogData.DataObjects).ToArray());

                return;
            }

            ++objectDiscoveredEvent.RetryCount;

            // The new retry count goes first because the {retryCount} placeholder comes before the
            // object, scan and storage templates.
            Log.Information("Object scan retry (Retry Count: {retryCount}):\n Object" + objectLogData.Template + "\n Scan" + scanLogData.Template + "\n Storage" + storageLogData.Template, new List<object> { objectDiscoveredEvent.RetryCount }.Concat(objectLogData.DataObjects).Concat(scanLogData.DataObjects).Concat(storageLogData.DataObjects).ToArray());

            // The reset happens before the wait. If cancellation occurs during the delay, the file
            // is left reset but no event is republished.
            await _fileProvider.Update((retryObjectScanningData.ScanningData.File).Id, FileUpdateDefinitions.ResetUploadAndScanProgress(), cancellationToken).ConfigureAwait(false);

            // PollyRetryTime is in seconds and Task.Delay takes milliseconds, so the default of 30
            // gives a 30000 ms wait.
            await Task.Delay(EnvironmentVariable.PollyRetryTime * 1000, cancellationToken).ConfigureAwait(false);

            // Pattern cases match on type, so subclasses of these exceptions also take the
            // Core-unavailable path.
            switch (retryObjectScanningData.Exception)
            {
                case CoreScanException:
                case TimeoutException:
                    await _eventBusService.PublishMetaDefenderCoreUnavailableEvent(new MetaDefenderCoreUnavailableEvent
                    {
                        MetaDefenderCoreId = retryObjectScanningData.ObjectReadyForScanEvent.MetaDefenderCoreId,
                        ObjectDiscoveredEvent = objectDiscoveredEvent
                    }, cancellationToken).ConfigureAwait(false);

                    return;
                default:
                    await _eventBusService.PublishObjectDiscoveredEvent(objectDiscoveredEvent, cancellationToken).ConfigureAwait(false);

                    return;
            }
        }

        private readonly IFileProvider _fileProvider;
        private readonly IEventBusService _eventBusService;
        private readonly IProcessLogService _processLogService;
    }
}
