/*
 * Runs discovery jobs in response to event bus messages. On start it resets the discovery state of
 * each new-files scan, then subscribes five handlers. Full and webhook runs are tracked in two
 * concurrent maps of cancellation sources, one keyed by scan id and one by scan id and event id,
 * so a duplicate start is skipped and a stop event can cancel running work. Each handler loads the
 * scan and its storage and passes them to the storage handler service. When a run ends, its map
 * entry is removed and its source disposed.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

namespace jalridex.mdcs.discovery.service
{
    internal sealed class DiscoveryService : IDiscoveryService
    {
        private readonly IEventBusService _eventBus;
        private readonly IStorageProvider _storageProvider;
        private readonly IScanProvider _scanProvider;
        private readonly IStorageHandlerService _storageHandlerService;
        private readonly IProcessLogService _processLogService;
        private readonly IScanCacheManager _scanCacheManager;
        /// <summary>
        /// Holds one source per running full discovery, from the TryAdd in StartDiscovery until
        /// RemoveCtFromCancellationMap takes it out; only the caller whose TryRemove succeeds
        /// cancels or disposes that source.
        /// </summary>
        private readonly ConcurrentDictionary<string, CancellationTokenSource> _scanCancellationMap = new();

        /// <summary>
        /// Same lifecycle for webhook runs. The key pairs the scan id with the event id as a
        /// string, so several webhook events for one scan can run at once, but not the same event
        /// id twice for the same scan.
        /// </summary>
        private readonly ConcurrentDictionary<(string, string), CancellationTokenSource>
            _webHookCancellationMap = new();

        public DiscoveryService(IEventBusService eventBus, IStorageHandlerService storageHandlerService,
            IStorageProvider storageProvider, IScanProvider scanProvider, IProcessLogService processLogService,
            IScanCacheManager scanCacheManager)
        {
            _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
            _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
            _processLogService = processLogService ?? throw new ArgumentNullException(nameof(processLogService));
            _storageHandlerService = storageHandlerService ??
                                     throw new ArgumentNullException(nameof(storageHandlerService));
            _scanCacheManager = scanCacheManager ?? throw new ArgumentNullException(nameof(scanCacheManager));
        }

        public async Task OnStarted(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The reset runs before any handler is subscribed, so it cannot overwrite a state
            // written by a discovery started in this process.
            await ResetNewFileScanStatus(cancellationToken).ConfigureAwait(false);

            // Subscriptions are awaited one by one; if one throws, the ones after it are not made.
            await _eventBus.SubscribeToStartDiscoveryEvent(StartDiscovery, cancellationToken).ConfigureAwait(false);
            await _eventBus.SubscribeToDiscoveryStoppedEvent(StopDiscovery, cancellationToken).ConfigureAwait(false);
            await _eventBus.SubscribeToStartSingleFileDiscoveryEvent(StartSingleFileDiscovery, cancellationToken)
                .ConfigureAwait(false);
            await _eventBus.SubscribeToShutDownDiscoveryServiceEvent(ShutDownService, cancellationToken)
                .ConfigureAwait(false);
            await _eventBus.SubscribeToWebHookDiscoveryObjectEvent(HandleWebHookDiscoveryObjectEvent, cancellationToken)
                .ConfigureAwait(false);
        }

        private async Task HandleWebHookDiscoveryObjectEvent(WebHookDiscoveryObjectEvent message
            , CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The source is created before the duplicate check so that TryAdd can publish it
            // atomically; a caller that loses the race disposes its own source.
            var cts = new CancellationTokenSource();
            var scanEventPair = (message.ScanId, message.Id.ToString());
            if (!_webHookCancellationMap.TryAdd(scanEventPair, cts))
            {
                ServiceLogger.Log(LoggerName.Both,
                    $"Skipped discovery event because a discovery process (ID: {message.ScanId}- {message.Id}) is already running.");

                cts.Dispose();

                return;
            }

            // Cancelling the bus token removes this run's entry and cancels its source, which
            // stops the storage handler call below because that call runs on cts.Token, not on the
            // bus token.
            cancellationToken.Register(() => { RemoveCtFromCancellationMap(scanEventPair, true); });

            var data = await InitDiscoveryData(message.ScanId, cancellationToken).ConfigureAwait(false);
            if (data == null)
            {
                ServiceLogger.LogError(LoggerName.Both, "DiscoveryData cannot be initialized");
                cts.Dispose();

                return;
            }
            try
            {
                // The metadata string is parsed into WebHookMetadata and handed to the storage
                // handler; a null result ends the run after logging.
                var parsed = JsonParser<WebHookMetadata>.Deserialize(message.Metadata);
                if (parsed == null)
                {
                    ServiceLogger.LogError(LoggerName.Both, $"Error deserializing type of {typeof(WebHookMetadata)}");
                    cts.Dispose();
                    return;
                }
                
                // Runs on the map entry's token, so either the bus token registration or a
                // StopDiscovery for this scan id can cancel it.
                await _storageHandlerService.StartDiscovery(data, storageHandlerServiceMetadata: parsed, cancellationToken: cts.Token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Unlike a full run, a cancelled webhook run only logs; no scan state is written.
                ServiceLogger.LogError(LoggerName.Both, "Webhook object discovery cancelled");
            }
            finally
            {
                // Removes without cancelling and disposes the source. If a stop or a bus
                // cancellation already took the entry out, TryRemove fails and nothing happens.
                RemoveCtFromCancellationMap(scanEventPair, false);
            }
        }

        private async Task StartDiscovery(StartDiscoveryEvent message, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var cts = new CancellationTokenSource();
            // TryAdd fails when a run for this scan id is already in the map, for example a second
            // StartDiscoveryEvent for scan "A" while the first is still awaiting the storage
            // handler; the second event then logs and returns.
            if (!_scanCancellationMap.TryAdd(message.ScanId, cts))
            {
                ServiceLogger.Log(LoggerName.Both,
                    $"Skipped discovery event because a discovery process (ID: {message.ScanId}) is already running.");

                cts.Dispose();

                return;
            }

            // The registration outlives this call. After the finally below has removed the entry,
            // a later cancellation of this token removes and cancels whatever run is then in the
            // map under the same scan id.
            cancellationToken.Register(() => { RemoveCtFromCancellationMap(message.ScanId, true); });

            var discoveryData = await InitDiscoveryData(message.ScanId, cancellationToken)
                .ConfigureAwait(false);
            // InitDiscoveryData has already logged the reason. The map entry is removed, so a
            // later start for this scan is not skipped.
            if (discoveryData == null)
            {
                RemoveCtFromCancellationMap(message.ScanId, false);

                return;
            }

            try
            {
                // Uses cts.Token rather than the bus token, so StopDiscovery reaches this run only
                // through the map.
                await _storageHandlerService.StartDiscovery(discoveryData, cancellationToken: cts.Token)
                    .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Records the cancelled states without passing a token, so they are written even
                // when the cancellation came from the bus token.
                await HandleDiscoveryCancelledException(discoveryData)
                    .ConfigureAwait(false);
            }
            finally
            {
                // Normal completion, cancellation and any other exception all pass through here,
                // so the scan id is free for the next start; exceptions other than cancellation
                // still propagate afterwards.
                RemoveCtFromCancellationMap(message.ScanId, false);
            }
        }

        /// <summary>
        /// Returns null, after logging, when the scan or its storage no longer exists; any other
        /// exception from the providers propagates to the caller.
        /// </summary>
        private async Task<DiscoveryData> InitDiscoveryData(string scanId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            DiscoveryData data;
            try
            {
                var scan = await _scanProvider.GetById(scanId, cancellationToken)
                    .ConfigureAwait(false);
                if (scan == null)
                    throw new MissingDbRecordException($"Scan {scanId} does not exist anymore",
                        MissingPrerequisite.Scan);

                // The storage is looked up by the scan's StorageId, so a scan that points at a
                // deleted storage also yields null.
                var storage = await _storageProvider.GetById(scan.StorageId, cancellationToken)
                    .ConfigureAwait(false);
                if (storage == null)
                    throw new MissingDbRecordException($"Storage {scan.StorageId} does not exist anymore",
                        MissingPrerequisite.Scan);

                data = new DiscoveryData
                {
                    Scan = scan,
                    Storage = storage
                };
            }
            catch (MissingDbRecordException exception)
            {
                ServiceLogger.LogException(LoggerName.Both,
                    $"Discovery failed because db record is missing: {exception.Message}",
                    exception);
                return null;
            }

            return data;
        }

        /// <summary>
        /// Step order: both scan states are written, then the process log entry, then the cache is
        /// refreshed from the scan as re-read after the two updates just written.
        /// </summary>
        private async Task HandleDiscoveryCancelledException(DiscoveryData discoveryData)
        {
            await _scanProvider.Update(discoveryData.Scan.Id,
                ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Cancelled)).ConfigureAwait(false);

            await _scanProvider.Update(discoveryData.Scan.Id,
                ScanUpdateDefinitions.ScanningState(ScanningState.Cancelled)).ConfigureAwait(false);

            await _processLogService.LogProcessStatus(discoveryData.Storage, discoveryData.Scan,
                ProcessActionType.Cancelled, null).ConfigureAwait(false);

            // The scan is read again with CancellationToken.None so the cache gets the states just
            // written; if that read returns null, the scan loaded at the start, without those
            // states, is cached instead.
            var updatedScan = await _scanProvider.GetById(discoveryData.Scan.Id, CancellationToken.None)
                .ConfigureAwait(false);
            await _scanCacheManager.Set(updatedScan ?? discoveryData.Scan).ConfigureAwait(false);
        }

        private async Task StartSingleFileDiscovery(StartSingleFileDiscoveryEvent message,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Discovery runs on the bus token, so StopDiscovery cannot cancel a single-file run.
            cancellationToken.Register(() => { RemoveCtFromCancellationMap(message.ScanId, true); });

            var discoveryData = await InitDiscoveryData(message.ScanId, cancellationToken)
                .ConfigureAwait(false);
            if (discoveryData == null)
            {
                return;
            }

            try
            {
                await _storageHandlerService
                    .StartDiscovery(discoveryData, singleFileDetails: message.FileDetails,
                        cancellationToken: cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Same cancelled-state handling as a full run.
                await HandleDiscoveryCancelledException(discoveryData)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Going through TryRemove makes this idempotent: when it is called twice for scan "A", the
        /// second call finds no entry and returns.
        /// </summary>
        private void RemoveCtFromCancellationMap(string scanId, bool shouldCancelCts)
        {
            if (!_scanCancellationMap.TryRemove(scanId, out var ctSource))
            {
                return;
            }

            CancelToken(shouldCancelCts, ctSource);
        }

        /// <summary>
        /// Cancelling is optional but disposing is not. Callers pass false when a run ends on its
        /// own and true for a stop or bus cancellation; a source already disposed when Cancel runs
        /// is logged and disposed again.
        /// </summary>
        private static void CancelToken(bool shouldCancelCts, CancellationTokenSource ctSource)
        {
            if (shouldCancelCts)
            {
                try
                {
                    ctSource.Cancel();
                }
                catch (ObjectDisposedException exception)
                {
                    ServiceLogger.LogException(LoggerName.Both,
                        $"Could not cancel cancellation token because it was already disposed.", exception);
                }
            }

            ctSource.Dispose();
        }

        /// <summary>
        /// Same as the string overload, for the webhook map.
        /// </summary>
        private void RemoveCtFromCancellationMap((string, string) pair, bool shouldCancelCts)
        {
            if (!_webHookCancellationMap.TryRemove(pair, out var ctSource))
            {
                return;
            }

            CancelToken(shouldCancelCts, ctSource);
        }

        private async Task StopDiscovery(DiscoveryStoppedEvent message,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The scan must still exist; a stop for an unknown scan id logs and leaves any running
            // work untouched.
            var discovery = await _scanProvider.GetById(message.ScanId, cancellationToken)
                .ConfigureAwait(false);

            if (discovery is null)
            {
                ServiceLogger.LogError(LoggerName.Both, $"Expected to find scan {message.ScanId}");
                return;
            }

            // Cancels the full run for this scan id, if any, then each webhook run whose key
            // starts with the same scan id.
            RemoveCtFromCancellationMap(message.ScanId, true);

            // ConcurrentDictionary.Keys returns a snapshot, so entries can be removed while the
            // loop walks it; a key that its own run has already removed is skipped by TryRemove.
            var toRemove = _webHookCancellationMap.Keys
                .Where(o => o.Item1.Equals(message.ScanId));
            foreach (var tuple in toRemove)
            {
                RemoveCtFromCancellationMap(tuple, true);
            }

            // The discovery state is set to Cancelled whether or not a run was found in either
            // map.
            await _scanProvider.Update(message.ScanId,
                ScanUpdateDefinitions.DiscoveryState(DiscoveryState.Cancelled), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Only forwards to Program.Shutdown, which by default stops the host and then ends the
        /// process with Environment.Exit.
        /// </summary>
        private static async Task ShutDownService(ShutDownDiscoveryServiceEvent message,
            CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await Program.Shutdown().ConfigureAwait(false);
        }

        private async Task ResetNewFileScanStatus(CancellationToken cancellationToken = default)
        {
            // The storage list is materialised once; each storage then costs one scan lookup and
            // at most one update.
            var storages = (await _storageProvider.GetAllWithNewFilesScanEnabled(cancellationToken)
                .ConfigureAwait(false)).ToList();

            foreach (var storage in storages)
            {
                var newFileScan = await _scanProvider.GetOneByScanTypeAndStorage(storage.Id, ScanType.NewFiles,
                                cancellationToken)
                    .ConfigureAwait(false);
                // Storages with new-files scanning enabled but no NewFiles scan are skipped.
                if (newFileScan == null)
                {
                    continue;
                }

                await _scanProvider.Update(newFileScan.Id,
                    ScanUpdateDefinitions.DiscoveryState(DiscoveryState.NotStarted),
                    cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
