/*
 * Receives scan-outcome events from the bus and runs the configured post actions for each file.
 * For every event it loads the file, its scan, the scan's storage and, when the event names one, a
 * core record, and bundles them as PostActionData; a missing record is logged and ends handling of
 * that event. Scanned files go through five handlers in a fixed order, are then marked available,
 * and a post-processed event is published. Failed scans go only through the tagging handler and
 * are marked failed. Revert requests are delegated to their handler and answered with a completion
 * event, which reports a missing record as a failure.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.models;

namespace jalridex.mdcs.post.actions.service;

internal sealed class PostActionsService : IPostActionsService
{
    private readonly IEventBusService _eventBus;
    private readonly IFileProvider _fileProvider;
    private readonly IScanProvider _scanProvider;
    private readonly IStorageProvider _storageProvider;
    private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
    private readonly IRevertEncryptedFileHandler _revertEncryptedFileHandler;
    /// <summary>
    /// Handlers run one after another in list order: tagging, then blockedFileRemediation, deepCdr,
    /// sanitizedFileRemediation and allowedFileRemediation.
    /// </summary>
    private readonly IEnumerable<IPostActionHandler> _postActionsHandlers;
    /// <summary>
    /// Only the tagging handler also reacts to failed scans.
    /// </summary>
    private readonly IEnumerable<IPostActionScanFailedHandler> _postActionScanFailedHandlers;

    public PostActionsService(
        IEventBusService eventBus,
        IFileProvider fileProvider,
        IScanProvider scanProvider,
        IStorageProvider storageProvider,
        IDeepCdrHandler deepCdrHandler,
        IFileTaggerHandler fileTaggerHandler,
        IBlockedFileMoveDeleteRemediationHandler blockedFileRemediationHandler,
        ISanitizedFileMoveRemediationHandler sanitizedFileRemediationHandler,
        IAllowedFileMoveRemediationHandler allowedFileRemediationHandler,
        IMetaDefenderCoreProvider metaDefenderCoreProvider,
        IRevertEncryptedFileHandler revertEncryptedFileHandler)
    {
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _scanProvider = scanProvider ?? throw new ArgumentNullException(nameof(scanProvider));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        _revertEncryptedFileHandler = revertEncryptedFileHandler ?? throw new ArgumentNullException(nameof(revertEncryptedFileHandler));
        // These five handlers are checked one by one because they are kept only inside the lists
        // below and not in fields of their own.
        if (fileTaggerHandler == null)
        {
            throw new ArgumentNullException(nameof(fileTaggerHandler));
        }
        
        if (deepCdrHandler == null)
        {
            throw new ArgumentNullException(nameof(deepCdrHandler));
        }
        
        if (blockedFileRemediationHandler == null)
        {
            throw new ArgumentNullException(nameof(blockedFileRemediationHandler));
        }
        
        if (sanitizedFileRemediationHandler == null)
        {
            throw new ArgumentNullException(nameof(sanitizedFileRemediationHandler));
        }
        
        if (allowedFileRemediationHandler == null)
        {
            throw new ArgumentNullException(nameof(allowedFileRemediationHandler));
        }
        
        _postActionsHandlers = new List<IPostActionHandler>
        {
            fileTaggerHandler, blockedFileRemediationHandler, deepCdrHandler, sanitizedFileRemediationHandler,
            allowedFileRemediationHandler
        };

        // IFileTaggerHandler is used here as both handler types, so it must convert to both
        // interfaces.
        _postActionScanFailedHandlers = new[] { fileTaggerHandler };
    }

    /// <summary>
    /// Called once the host reports that the application has started. It registers the four bus
    /// callbacks and returns without awaiting the returned tasks.
    /// </summary>
    public void OnStarted(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        _eventBus.SubscribeToFailedToScanFileEvent(FailedToScanEventHandler, cancellationToken);
        _eventBus.SubscribeToFileScannedEvent(FileScannedEventHandler, cancellationToken);
        _eventBus.SubscribeToShutDownPostActionsServiceEvent(ShutDownServiceEventHandler, cancellationToken);
        _eventBus.SubscribeToRevertEncryptedFileStartEvent(RevertEncryptedFileHandler, cancellationToken);
    }

    private async Task FileScannedEventHandler(FileScannedEvent fileScannedEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A null event is logged and dropped rather than thrown, so the bus callback completes
        // normally.
        if (fileScannedEvent == null)
        {
            ServiceLogger.LogError(LoggerName.PostActionsService, $"{nameof(FileScannedEventHandler)}: Failed to execute post actions. {nameof(FileScannedEvent)} is null");
            return;
        }

        PostActionData postActionData;
        // Only the data load sits inside the try, so only MissingDbRecordException is caught here
        // and any other exception propagates to the bus callback.
        try
        {
            postActionData = await InitializePostActionData(fileScannedEvent, cancellationToken).ConfigureAwait(false);
        }
        catch (MissingDbRecordException e)
        {
            // A missing file, scan, storage or core record is logged as a warning, and the event
            // is dropped without changing the file's state.
            ServiceLogger.LogException(
                LoggerName.PostActionsService,
                $"{nameof(FileScannedEventHandler)}: Failed to execute post actions.",
                e,
                LogLevel.Warning);
            
            return;
        }

        foreach (var postActionHandler in _postActionsHandlers)
        {
            // A handler runs only if it is enabled in the storage config and can act on this data.
            // The checks run in that order, so CanDoPostAction is never asked of a disabled
            // handler.
            if (!postActionHandler.IsPostActionEnabled(postActionData.Storage))
            {
                continue;
            }

            if (await postActionHandler.CanDoPostAction(postActionData, cancellationToken).ConfigureAwait(false))
            {
                // An exception from any handler propagates and skips the remaining handlers, the
                // state update and the publish below.
                await postActionHandler.HandleFileScannedEvent(fileScannedEvent, postActionData, cancellationToken)
                    .ConfigureAwait(false);
            }
        }
        
        // The file is marked Available, and the event is published, only after every applicable
        // handler has finished.
        await _fileProvider.Update(postActionData.File.Id, FileUpdateDefinitions.ProcessingStateUpdateDefinition(ProcessingState.Available), cancellationToken).ConfigureAwait(false);
        await PublishFilePostProcessedEvent(postActionData, cancellationToken).ConfigureAwait(false);
    }

    private async Task FailedToScanEventHandler(FailedToScanFileEvent errorEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (errorEvent == null)
        {
            ServiceLogger.LogError(LoggerName.PostActionsService, $"{nameof(FailedToScanEventHandler)}: Failed to execute post actions. ErrorEvent is null");
            return;
        }

        PostActionData postActionData;
        try
        {
            postActionData = await InitializePostActionData(errorEvent, cancellationToken).ConfigureAwait(false);
        }
        catch (MissingDbRecordException e)
        {
            ServiceLogger.LogException(
                LoggerName.PostActionsService,
                $"{nameof(FailedToScanEventHandler)}: Failed to execute post actions.",
                e,
                LogLevel.Warning);
            
            return;
        }

        // The same enabled-then-capable checks as for scanned files, applied to the failed-scan
        // handler list.
        foreach (var postActionScanFailedHandler in _postActionScanFailedHandlers)
        {
            if (!postActionScanFailedHandler.IsPostActionEnabled(postActionData.Storage))
            {
                continue;   
            }
            
            if (await postActionScanFailedHandler.CanDoPostAction(postActionData, cancellationToken).ConfigureAwait(false))
            {
                await postActionScanFailedHandler.HandleFailedToScanFileEvent(errorEvent, postActionData, cancellationToken)
                    .ConfigureAwait(false);
            }
        }

        // Failed scans are marked failed with the current UTC time, and no post-processed event is
        // published for them.
        await _fileProvider.Update(errorEvent.FileId, FileUpdateDefinitions.FileProcessingFailedUpdateDefinitions(DateTime.UtcNow), cancellationToken).ConfigureAwait(false);
    }

    private static async Task ShutDownServiceEventHandler(ShutDownPostActionsServiceEvent message, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // A bus shutdown request stops the whole process.
        await Program.Shutdown().ConfigureAwait(false);
    }

    private async Task RevertEncryptedFileHandler(RevertEncryptedFileStartEvent revertEncryptedFileStartEvent, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        RevertEncryptedFileCompleteEvent revertEncryptedFileCompleteEvent;
        try
        {
            // Loading and reverting share one try block, so a MissingDbRecordException thrown from
            // within RevertEncryptedFile also becomes a failed completion event.
            var postActionData =
                await InitializePostActionData(revertEncryptedFileStartEvent, cancellationToken).ConfigureAwait(false);

            revertEncryptedFileCompleteEvent =
                await _revertEncryptedFileHandler.RevertEncryptedFile(postActionData, cancellationToken)
                    .ConfigureAwait(false);
        }
        catch (MissingDbRecordException e)
        {
            ServiceLogger.LogException(
                LoggerName.PostActionsService,
                $"{nameof(FailedToScanEventHandler)}: Failed to execute post actions.",
                e,
                LogLevel.Warning);

            // Maps the missing record to the reported result. An unknown prerequisite throws, and
            // then no completion event is sent.
            var result = e.MissingPrerequisite switch
            {
                MissingPrerequisite.File => Result.FailedFileNotFound,
                MissingPrerequisite.Storage => Result.FailedStorageNotFound,
                MissingPrerequisite.Scan => Result.FailedScanNotFound,
                MissingPrerequisite.MetaDefenderCore => Result.FailedDbRecordNotFound,
                _ => throw new ArgumentOutOfRangeException(nameof(e.MissingPrerequisite))
            };
            
            // The failure event carries DecryptStatus.Failed, the mapped result and the requested
            // file id.
            revertEncryptedFileCompleteEvent = new RevertEncryptedFileCompleteEvent
            {
                DecryptStatus = DecryptStatus.Failed,
                FileId = revertEncryptedFileStartEvent.FileId,
                Result = result
            };
        }

        // The requesting user id is copied onto the event on both the success path and the failure
        // path.
        revertEncryptedFileCompleteEvent.UserId = revertEncryptedFileStartEvent.UserId;
        
        await _eventBus.PublishRevertEncryptedFileCompleteEvent(revertEncryptedFileCompleteEvent, cancellationToken).ConfigureAwait(false);
    }
    
    /// <summary>
    /// Loads records in dependency order: the file by the event's id, the scan by the file's
    /// ScanId, then the storage by the scan's StorageId. Each lookup needs the record before it,
    /// and the first record found missing throws MissingDbRecordException tagged with that
    /// prerequisite. The core record is looked up only when the event's core id is not blank.
    /// </summary>
    private async Task<PostActionData> InitializePostActionData(FileEvent postActionFileEvent, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Stays null when the event names no core.
        MetaDefenderCore metadefenderCore = null;
        var file = await _fileProvider.GetById(postActionFileEvent.FileId, cancellationToken).ConfigureAwait(false);
        if (file == null)
        {
            throw new MissingDbRecordException($"Failed to process file because db record is missing: File with ID {postActionFileEvent.FileId}", MissingPrerequisite.File);
        }

        var scan = await _scanProvider.GetById(file.ScanId, cancellationToken).ConfigureAwait(false);
        if (scan == null)
        {
            throw new MissingDbRecordException($"Failed to process file because db record is missing: Scan with ID {file.ScanId}", MissingPrerequisite.Scan);
        }

        var storage = await _storageProvider.GetById(scan.StorageId, cancellationToken).ConfigureAwait(false);
        if (storage == null)
        {
            throw new MissingDbRecordException($"Failed to process file because db record is missing: Storage with ID {scan.StorageId}", MissingPrerequisite.Storage);
        }
        
        if (!postActionFileEvent.MetaDefenderCoreId.IsNullOrWhiteSpace())
        {
            metadefenderCore = await _metaDefenderCoreProvider.GetById(postActionFileEvent.MetaDefenderCoreId, cancellationToken).ConfigureAwait(false);
            if (metadefenderCore == null)
            {
                throw new MissingDbRecordException($"Failed to process file because db record is missing: MetaDefender Core with ID {postActionFileEvent.MetaDefenderCoreId}", MissingPrerequisite.MetaDefenderCore);
            }    
        }

        return new PostActionData
        {
            Storage = storage,
            Scan = scan,
            File = file,
            MetaDefenderCore = metadefenderCore
        };
    }

    /// <summary>
    /// Null-conditional reads let a null file or storage yield null ids. The status is Blocked when
    /// BlockedFileHelper says so and Allowed otherwise.
    /// </summary>
    private async Task PublishFilePostProcessedEvent(PostActionData postActionData, CancellationToken cancellationToken)
    {
        await _eventBus.PublishFilePostProcessedEvent(new FilePostProcessedEvent
        {
            FileId = postActionData.File?.Id,
            SourceStorageId = postActionData.Storage?.Id,
            PostProcessedFileStatus = BlockedFileHelper.IsBlocked(postActionData) ? PostProcessedFileStatus.Blocked : PostProcessedFileStatus.Allowed,
        }, cancellationToken).ConfigureAwait(false);
    }
}
