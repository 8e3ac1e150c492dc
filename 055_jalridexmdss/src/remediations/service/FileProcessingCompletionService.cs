/*
 * Records the end of a file's processing as failed, cancelled or available. Each public method
 * first calls UpdateNotAppliedActionsToCannotBeApplied, which reads the file's remediation actions
 * from the status cache, turns any still not applied into cannot be applied, saves all of them and
 * writes their results into the cached file. The method then sets the new state on the passed
 * file, copies the relevant fields into the cached entry and flushes it. Only when the flush
 * succeeds does it clear the remediation status cache and the file's cache entry and, if
 * shouldNotify is set, publish a FilePostProcessedEvent.
 */
using jalridex.mdss.core.events;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus.common;
using Npgsql;
using Serilog;
using System.Data.Common;

namespace jalridex.mdss.remediations.service;

internal sealed class FileProcessingCompletionService : IFileProcessingCompletionService
{
    /// <summary>
    /// Write-through cache of files: changes are applied as delegates on the cached entry, sent to
    /// storage by WriteToCacheAndFlushAsync, and the entry is dropped by InvalidateEntry once that
    /// has succeeded.
    /// </summary>
    private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider;
    private readonly IEventBusService _eventBus;
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    private readonly IObjectRemediationActionRepository _objectRemediationActionRepository;
    private readonly IRemediationStatusCachedProvider _remediationStatusCachedProvider;

    public FileProcessingCompletionService(
        IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        IObjectRemediationActionRepository objectRemediationActionRepository,
        IEventBusService eventBus,
        IEventBusTenantProvider eventBusTenantProvider,
        IRemediationStatusCachedProvider remediationStatusCachedProvider)
    {
        // Every dependency is required; a null argument throws at construction rather than on
        // first use.
        _fileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));
        _eventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        _eventBusTenantProvider = eventBusTenantProvider ?? throw new ArgumentNullException(nameof(eventBusTenantProvider));
        _objectRemediationActionRepository = objectRemediationActionRepository ?? throw new ArgumentNullException(nameof(objectRemediationActionRepository));
        _remediationStatusCachedProvider = remediationStatusCachedProvider ?? throw new ArgumentNullException(nameof(remediationStatusCachedProvider));
    }

    public async Task UpdateFileWithFailed(FileDto file, ScanDto scan, WorkflowDto workflow, bool shouldNotify, CancellationToken cancellationToken = default)
    {
        // Checks for cancellation before any cache, repository or state change, so a cancelled
        // call leaves nothing half-written.
        cancellationToken.ThrowIfCancellationRequested();

        // Runs before the flush below, so the remediation results written to the cached file are
        // flushed with the failed state.
        await UpdateNotAppliedActionsToCannotBeApplied(file, cancellationToken);

        file.ProcessingState = ProcessingState.ProcessingFailed;
        file.FileProcessingDetails.ProcessingFailedTime = DateTime.UtcNow;
        // Each failed completion adds one retry, e.g. a count of 2 becomes 3 and is copied to the
        // cache on the next line.
        file.FileProcessingDetails.ProcessingRetryCount++;

        // The delegate copies only the listed fields from the passed file onto the cached entry;
        // ExceptionDetails is not set here, so it carries whatever the caller put on the file.
        bool flushed = await _fileCachedProvider.WriteToCacheAndFlushAsync(file.Id, cachedFile =>
        {
            cachedFile.ProcessingState = file.ProcessingState;
            cachedFile.FileProcessingDetails.ProcessingFailedTime = file.FileProcessingDetails.ProcessingFailedTime;
            cachedFile.FileProcessingDetails.ProcessingRetryCount = file.FileProcessingDetails.ProcessingRetryCount;
            cachedFile.ExceptionDetails = file.ExceptionDetails;
        }, cancellationToken);

        // On a failed flush the file and status cache entries stay in place and no event goes out,
        // so the cached state is not discarded before it reaches storage.
        if (!flushed)
        {
            Log.Warning("Could not flush the failed processing state for file {FileId}; the cache entries are kept and no event is published", file.Id);
            return;
        }

        // Runs only after a successful flush, because once these entries are gone the cache no
        // longer holds the file's remediation state or updated fields.
        await _remediationStatusCachedProvider.CleanupFileCache(file.Id, cancellationToken);

        await _fileCachedProvider.InvalidateEntry(file.Id, cancellationToken);

        // With shouldNotify false the caches are still cleared; only the event is skipped.
        if (!shouldNotify) return;

        await _eventBus.PublishFilePostProcessedEvent(new FilePostProcessedEvent
        {
            ObjectId = file.Id,
            WorkflowId = workflow.Id,
            SourceStorageId = scan.StorageId,
            MessagePriority = scan.Priority,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }

    public async Task UpdateFileWithCancelled(FileDto file, ScanDto scan, WorkflowDto workflow, bool shouldNotify, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await UpdateNotAppliedActionsToCannotBeApplied(file, cancellationToken);

        file.ProcessingState = ProcessingState.ProcessingCancelled;
        // A cancelled file reuses ProcessingFailedTime for its end time, and unlike the failed
        // path the retry count stays unchanged.
        file.FileProcessingDetails.ProcessingFailedTime = DateTime.UtcNow;

        bool flushed = await _fileCachedProvider.WriteToCacheAndFlushAsync(file.Id, cachedFile =>
        {
            cachedFile.ProcessingState = file.ProcessingState;
            cachedFile.ExceptionDetails = file.ExceptionDetails;
            cachedFile.FileProcessingDetails.ProcessingFailedTime = file.FileProcessingDetails.ProcessingFailedTime;
        }, cancellationToken);

        if (!flushed)
        {
            Log.Warning("Could not flush the cancelled processing state for file {FileId}; the cache entries are kept and no event is published", file.Id);
            return;
        }

        await _remediationStatusCachedProvider.CleanupFileCache(file.Id, cancellationToken);

        await _fileCachedProvider.InvalidateEntry(file.Id, cancellationToken);

        if (!shouldNotify) return;

        await _eventBus.PublishFilePostProcessedEvent(new FilePostProcessedEvent
        {
            ObjectId = file.Id,
            WorkflowId = workflow.Id,
            SourceStorageId = scan.StorageId,
            MessagePriority = scan.Priority,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }

    public async Task UpdateFileWithAvailable(FileDto file, ScanDto scan, WorkflowDto workflow, bool shouldNotify, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        List<ObjectRemediationActionDto> remediationActions =
            await UpdateNotAppliedActionsToCannotBeApplied(file, cancellationToken);

        // Any action ending in RemediationFailed marks the file as available with failures; e.g.
        // states [RemediationFailed, RemediationCannotBeApplied] give
        // ProcessingAvailableWithRemediationFailures, while an empty list gives
        // ProcessingAvailable.
        file.ProcessingState = remediationActions.Any(o => o.ObjectActionState == ObjectActionState.RemediationFailed)
            ? ProcessingState.ProcessingAvailableWithRemediationFailures
            : ProcessingState.ProcessingAvailable;

        // Only ProcessingState is copied here; the remediation flags were already written to the
        // cached entry by the helper call above.
        bool flushed = await _fileCachedProvider.WriteToCacheAndFlushAsync(file.Id, cachedFile =>
        {
            cachedFile.ProcessingState = file.ProcessingState;
        }, cancellationToken);

        if (!flushed)
        {
            Log.Warning("Could not flush the available processing state for file {FileId}; the cache entries are kept and no event is published", file.Id);
            return;
        }

        await _remediationStatusCachedProvider.CleanupFileCache(file.Id, cancellationToken);

        await _fileCachedProvider.InvalidateEntry(file.Id, cancellationToken);

        if (!shouldNotify) return;

        // Of the three events, only the available path sets PostProcessedFileStatus.
        await _eventBus.PublishFilePostProcessedEvent(new FilePostProcessedEvent
        {
            ObjectId = file.Id,
            WorkflowId = workflow.Id,
            SourceStorageId = scan.StorageId,
            PostProcessedFileStatus = GetPostProcessedFileStatus(file, workflow),
            MessagePriority = scan.Priority,
            TenantId = _eventBusTenantProvider.TenantId
        }, cancellationToken);
    }

    /// <summary>
    /// A move-then-drop-accessibility workflow always reports Moved without checking whether the
    /// file is blocked; any other flow reports Blocked or Clean from FileExtensions.IsBlocked.
    /// </summary>
    private static PostProcessedObjectStatus GetPostProcessedFileStatus(FileDto file, WorkflowDto workflow)
    {

        if (workflow.ScanProcessFlow == ScanProcessFlowDto.MoveThenDropAccessibility)
        {
            return PostProcessedObjectStatus.Moved;
        }

        bool isBlocked = FileExtensions.IsBlocked(file, workflow);

        return isBlocked
            ? PostProcessedObjectStatus.Blocked
            : PostProcessedObjectStatus.Clean;
    }

    /// <summary>
    /// Returns the actions read from the status cache, with each not-applied state replaced by
    /// cannot-be-applied, so callers can judge the file's final outcome from them.
    /// </summary>
    private async Task<List<ObjectRemediationActionDto>> UpdateNotAppliedActionsToCannotBeApplied(FileDto file, CancellationToken cancellationToken)
    {
        List<ObjectRemediationActionDto> actions = await _remediationStatusCachedProvider.GetAllActions(file.Id, cancellationToken);

        // With no actions there is nothing to save or fold into the cached file, and the empty
        // list is returned as is.
        if (actions.Count == 0)
        {
            return actions;
        }

        IEnumerable<ObjectRemediationActionDto> objectsToUpdate = actions.Where(o => o.ObjectActionState == ObjectActionState.RemediationNotApplied);
        // The state is changed on the listed objects themselves, so both the rows saved below and
        // the returned list carry the new state.
        foreach (ObjectRemediationActionDto action in objectsToUpdate)
        {
            action.ObjectActionState = ObjectActionState.RemediationCannotBeApplied;
        }

        try
        {
            // Saves every action, not just the changed ones; SQLSTATE 23505 is PostgreSQL's unique
            // violation, which is logged as a warning and ignored, while any other error
            // propagates.
            await _objectRemediationActionRepository.AddRange(actions.Select(o => o.ToObjectRemediationAction()), cancellationToken);
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException ex) when (ex.InnerException is PostgresException { SqlState: "23505" })
        {
            Log.Warning(ex, "Duplicate key violation when persisting remediation actions for file {FileId}. Actions were already persisted by a concurrent completion path", file.Id);
        }

        // The actions' final states set the file's remediation flags on the cached file, which the caller flushes.
        await _fileCachedProvider.WriteToCache(file.Id, cachedFile => actions.ForEach(a => FileRemediationActionHelper.GetFileWithUpdatedRemediationInformation(cachedFile, a)), cancellationToken);

        // The returned list holds the final action states the caller uses.
        return actions;
    }
}
