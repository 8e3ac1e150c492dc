/*
 * Handles remediation-action-completed events from the event bus. Each event gets its own DI
 * scope, tenant, trace span and registered cancellation source, then loads the file, scan,
 * storage, account and workflow data and routes on the result. A cancelled remediation, or a scan
 * that is cancelling or cancelled, publishes an aborted notification. Success marks the cached
 * action completed and may run a post-process RPC. A failure marks the action failed and is
 * audit-logged at Information or Error depending on its summary. Each path that records an action
 * then publishes a completed notification once all actions of that remediation type are done in
 * the status cache.
 */
using System.Text.Json;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.optel;
using Serilog;

#pragma warning disable UnusedVariable

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Holds only the event bus, the cancellation handler and the scope factory. Everything tenant- or
/// request-scoped is resolved per event through RemediationCompletedServiceContext.
/// </summary>
internal sealed class RemediationCompletedService : IRemediationCompletedService
{
    /// <summary>
    /// The comparer is OrdinalIgnoreCase, so a summary matching one of these texts in any letter
    /// case takes the failure branch that audit-logs at Information instead of the Error path in
    /// HandleRemediationFailed.
    /// </summary>
    private static readonly HashSet<string> SkipRetryErrorMessages = new(StringComparer.OrdinalIgnoreCase)
    {
        "Unable to upload 0B file to Azure Files. For more information regarding this, please consult our documentation.",
        // macOS
        "Access is restricted as the mount overlaps with a protected system directory"
    };

    /// <summary>
    /// Resolves the scoped services of one event's scope in one place. It must not outlive the
    /// handler that created it, because the scope is disposed when that handler returns.
    /// </summary>
    internal class RemediationCompletedServiceContext
    {
        /// <summary>
        /// A plain field rather than an init property. The handler sets the event's tenant on it
        /// right after construction, before any other resolved service is called.
        /// </summary>
        internal ITenantProvider TenantProvider;

        public RemediationCompletedServiceContext(IServiceScope scope)
        {
            FileCachedProvider = scope.ServiceProvider.GetRequiredService<IWriteThroughCachedProvider<FileDto>>();
            Mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
            InitRemediationDataHelper = scope.ServiceProvider.GetRequiredService<IInitRemediationDataHelper>();
            ObjectRemediationLogService = scope.ServiceProvider.GetRequiredService<IObjectRemediationLogService>();
            RemediationStatusCachedProvider = scope.ServiceProvider.GetRequiredService<IRemediationStatusCachedProvider>();
            TraceService = scope.ServiceProvider.GetRequiredService<ITraceService>();
            TenantProvider = scope.ServiceProvider.GetRequiredService<ITenantProvider>();
        }
        
        internal IWriteThroughCachedProvider<FileDto> FileCachedProvider { get; init; }
        internal IMediator Mediator { get; init; }
        internal IInitRemediationDataHelper InitRemediationDataHelper { get; init; }
        internal IObjectRemediationLogService ObjectRemediationLogService { get; init; }
        internal IRemediationStatusCachedProvider RemediationStatusCachedProvider { get; init; }
        internal ITraceService TraceService { get; init; }
    }
    
    private readonly IEventBusService _eventBus;
    private readonly ICancellationEventHandler _cancellationEventHandler;
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    /// Scoped services are not injected here; they come from a new scope for each event.
    /// </summary>
    public RemediationCompletedService(IEventBusService eventBusService, ICancellationEventHandler cancellationEventHandler, IServiceScopeFactory serviceScopeFactory)
    {
        _eventBus = eventBusService;
        _cancellationEventHandler = cancellationEventHandler;
        _serviceScopeFactory = serviceScopeFactory;
    }
    
    /// <summary>
    /// A null Summary returns false. For example, a Failed event with Summary null goes to the else
    /// branch and is logged at Error.
    /// </summary>
    private static bool ShouldSkipRetry(RemediationError exception)
    {
        return exception.Summary != null && SkipRetryErrorMessages.Contains(exception.Summary);
    }

    /// <summary>
    /// Throws before subscribing if the token is already cancelled; no events reach the handler
    /// until this subscription is made.
    /// </summary>
    public async Task OnStarted(CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        await _eventBus.SubscribeToRemediationActionCompletedEvent(RemediationActionCompletedEventHandler, cancellationToken);
    }
    
    /// <summary>
    /// Steps run in a fixed order: scope, tenant, span, cancellation registration, data load, then
    /// exactly one branch on the result.
    /// </summary>
    private async Task RemediationActionCompletedEventHandler(RemediationActionCompletedEvent remediationActionCompletedEvent, CancellationToken cancellationToken)
    {
        // Disposed when the handler returns, which also ends the lifetime of every service held by
        // the context.
        using var scope = _serviceScopeFactory.CreateScope();
        
        RemediationCompletedServiceContext context = new (scope);
        // Must come before InitRemediationData so that data lookups run for the event's tenant.
        context.TenantProvider.SetTenantId(remediationActionCompletedEvent.TenantId);

        using ITelemetrySpanWrapper span = context.TraceService.StartActiveSpan(nameof(RemediationActionCompletedEvent));
        span.AddEvent(nameof(RemediationActionCompletedEvent), ("ObjectId", remediationActionCompletedEvent.ObjectId));

        // The source is keyed by event id, scan instance id (empty string when null) and object
        // id. Its token, not the handler's, is the one HandleRemediationError passes to the cache
        // calls.
        CancellationTokenSource cancellationTokenSource = _cancellationEventHandler
            .RegisterCancellationTokenSource(remediationActionCompletedEvent.Id, remediationActionCompletedEvent.ScanInstanceId ?? string.Empty, remediationActionCompletedEvent.ObjectId, cancellationToken);

        (FileDto? file, ScanDto? scan, NewStorage? storage, AccountDto? accountDto, WorkflowDto? workflowDto)
            = await context.InitRemediationDataHelper.InitRemediationData(remediationActionCompletedEvent.ObjectId);

        // Distinguishes a cancel of this remediation from a cancel at scan level; both enter the
        // same branch below.
        bool isRemediationCancelled = remediationActionCompletedEvent.Result == RemediationResult.Cancelled;
        
        // Checked first, so even a Successful or Failed result is treated as aborted while the
        // scan is Cancelling or Cancelled.
        if (IsFileOrScanCancelled(remediationActionCompletedEvent, scan))
        {
            await HandleCancelledRemediationOrScan(context.Mediator, file, scan, workflowDto, isRemediationCancelled);
        } 
        else if (remediationActionCompletedEvent.Result == RemediationResult.Failed && ShouldSkipRetry(remediationActionCompletedEvent.RemediationError))
        {
            // Failed with a listed summary: the action is still marked failed, but the audit entry
            // uses Information level.
            var objectRemediationAction = await HandleRemediationError(context.RemediationStatusCachedProvider, remediationActionCompletedEvent, file, cancellationTokenSource);

            // Null means the action is no longer in the status cache; nothing is audit-logged and
            // no completion check runs.
            if (objectRemediationAction == null)
            {
                return;
            }

            // Information level here, versus Error in HandleRemediationFailed, is the only
            // difference between the two failure branches besides the extra Log.Error there.
            await context.ObjectRemediationLogService.LogAction(file, storage, scan, AuditLogLevel.Information, objectRemediationAction, remediationActionCompletedEvent.ActionDetails.ActionMetadata, cancellationToken);

            await PublishCompletedOnceAllActionsAreDone(context.RemediationStatusCachedProvider, context.Mediator,
                remediationActionCompletedEvent, file, storage, scan, workflowDto, accountDto, cancellationToken);
        } 
        else if (remediationActionCompletedEvent.Result == RemediationResult.Successful)
        {
            // Reached only for Successful when the scan is neither cancelling nor cancelled.
            await HandleSuccessfulCompletedRemediation(context, remediationActionCompletedEvent, file, scan, storage, workflowDto, accountDto, cancellationToken);
        }
        else
        {
            // Any other result lands here, including Failed whose summary is null or not in
            // SkipRetryErrorMessages.
            var objectRemediationAction = await HandleRemediationError(context.RemediationStatusCachedProvider, remediationActionCompletedEvent, file, cancellationTokenSource);

            if (objectRemediationAction == null)
            {
                return;
            }

            await HandleRemediationFailed(context.ObjectRemediationLogService, context.RemediationStatusCachedProvider, context.Mediator, remediationActionCompletedEvent, file, storage, scan, workflowDto, accountDto, objectRemediationAction, cancellationToken);
        }
    }

    /// <summary>
    /// Example: result Successful with scan state Cancelling returns true; result Failed with any
    /// other scan state returns false.
    /// </summary>
    private static bool IsFileOrScanCancelled(RemediationActionCompletedEvent remediationActionCompletedEvent, ScanDto scan) =>
        remediationActionCompletedEvent.Result == RemediationResult.Cancelled
        || scan.ScanningState == ScanningState.Cancelling
        || scan.ScanningState == ScanningState.Cancelled;

    /// <summary>
    /// In the else branch the scan is known to be Cancelling or Cancelled, because the event result
    /// was not Cancelled.
    /// </summary>
    private static async Task HandleCancelledRemediationOrScan(IMediator mediator, FileDto file, ScanDto scan, WorkflowDto workflowDto, bool isRemediationCancelled)
    {
        if (isRemediationCancelled)
        {
            await mediator.Publish(new RemediationAbortedNotification()
            {
                File = file,
                Scan = scan,
                Workflow = workflowDto,
                TerminalState = RemediationTerminalState.RemediationCancelled
            });
        }
        else
        {
            // Cancelled scan gives RemediationAborted; Cancelling scan gives RemediationFailed.
            RemediationTerminalState terminalState = scan.ScanningState == ScanningState.Cancelled
                ? RemediationTerminalState.RemediationAborted
                : RemediationTerminalState.RemediationFailed;

            await mediator.Publish(new RemediationAbortedNotification()
            {
                File = file,
                Scan = scan,
                Workflow = workflowDto,
                TerminalState = terminalState
            });
        }
    }

    /// <summary>
    /// Looks up the action by file id, remediation type and action id, sets it Failed, appends the
    /// error text and writes it back. The updated object is returned for audit logging.
    /// </summary>
    private static async Task<ObjectRemediationActionDto?> HandleRemediationError(IRemediationStatusCachedProvider remediationStatusCachedProvider, RemediationActionCompletedEvent remediationActionCompletedEvent, FileDto file, CancellationTokenSource cts)
    {
        // The event's RemediationType is converted to the infrastructure enum by numeric cast, so
        // the two enums must share underlying values.
        var objectRemediationAction = await remediationStatusCachedProvider.GetActionById(file.Id, (jalridex.mdss.core.infrastructure.RemediationType)remediationActionCompletedEvent.RemediationType, remediationActionCompletedEvent.ActionDetails.ActionId, cts.Token);

        if (objectRemediationAction == null)
        {
            Log.Warning("Remediation action {ActionId} not found in cache for file {FileId} (cache already cleaned). Skipping error recording",
                remediationActionCompletedEvent.ActionDetails.ActionId, file.Id);
            return null;
        }
        
        objectRemediationAction.ObjectActionState = ObjectActionState.Failed;
        // Details may be null; the generic text is stored instead so the exceptions list always
        // gets an entry.
        objectRemediationAction.Exceptions.Add(
            remediationActionCompletedEvent.RemediationError.Details ?? "An error has occurred applying this remediation");

        await remediationStatusCachedProvider.UpdateAction(file.Id, (jalridex.mdss.core.infrastructure.RemediationType)remediationActionCompletedEvent.RemediationType, objectRemediationAction, cts.Token);

        return objectRemediationAction;
    }
    
    /// <summary>
    /// Marks the action completed, optionally runs the post-process, then audit-logs and checks for
    /// overall completion.
    /// </summary>
    private async Task HandleSuccessfulCompletedRemediation(RemediationCompletedServiceContext context, RemediationActionCompletedEvent remediationActionCompletedEvent,
        FileDto file, ScanDto scan, NewStorage storage, WorkflowDto workflowDto, AccountDto accountDto, CancellationToken cancellation = default)
    {
        cancellation.ThrowIfCancellationRequested();
        
        var objectRemediationAction = await context.RemediationStatusCachedProvider.GetActionById(file.Id, (jalridex.mdss.core.infrastructure.RemediationType)remediationActionCompletedEvent.RemediationType, 
            remediationActionCompletedEvent.ActionDetails.ActionId, cancellation);

        // Unlike the error path, a missing action here ends the file's remediation with
        // RemediationFailed instead of returning silently.
        if (objectRemediationAction == null)
        {
            Log.Warning("Remediation action {ActionId} not found in cache for file {FileId} (cache already cleaned). Skipping success handling",
                remediationActionCompletedEvent.ActionDetails.ActionId, file.Id);

            await context.Mediator.Publish(
                new RemediationAbortedNotification()
                {
                    File = file,
                    Scan = scan,
                    Workflow = workflowDto,
                    TerminalState = RemediationTerminalState.RemediationFailed
                });
            return;
        }

        var objectLogInfo = file.GetLogInfo();
        var storageLogInfo = storage.GetLogInfo();
        var scanLogInfo = scan.GetLogInfo();
        // Computed once and reused for the update and the move-completion check below.
        var objectRemediationType = (jalridex.mdss.core.infrastructure.RemediationType)remediationActionCompletedEvent.RemediationType;

        objectRemediationAction.ObjectActionState = ObjectActionState.Completed;
        await context.RemediationStatusCachedProvider.UpdateAction(file.Id, objectRemediationType, objectRemediationAction, cancellation);

        
        string successfullyAppliedRemediationActionMessage = "Successfully applied {remediationActionType} on " +
                                                             $"file {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template}.";
        
        // The moved object is flagged for deletion only for the move action types, whose
        // post-process deletes the original from its source storage. Even then, it is flagged only
        // when AreAllActionsCompleted reports every action for this file and remediation type
        // (keeps aside) as done, and the current action has already been written as completed above.
        var shouldDeleteMovedObject = false;
        // Only these four action types can request deletion of the moved object.
        if (remediationActionCompletedEvent.ActionDetails.ActionType is 
            RemediationActionType.MoveAllowed or RemediationActionType.MoveBlocked
            or RemediationActionType.MoveAllowedAfterQuarantine or RemediationActionType.MovedDiscovered)
        {
             // Passes true for the third argument, whereas the completion check in
             // PublishCompletedOnceAllActionsAreDone passes false.
             shouldDeleteMovedObject = await context.RemediationStatusCachedProvider.AreAllActionsCompleted(
                file.Id, objectRemediationType, true, cancellation);
        }
        
        // Whether the action type needs a post-process is decided by the ShouldSendPostProcess
        // extension.
        if (remediationActionCompletedEvent.ActionDetails.ActionType.ShouldSendPostProcess())
        {
            // May throw on an RPC failure or a cancelled post-process; the success log, audit
            // entry and completion check below are then skipped.
            await HandleRemediationActionPostProcess(context, 
                    remediationActionCompletedEvent, file, storage, scan, objectRemediationAction, 
                    shouldDeleteMovedObject, cancellation);
        } 
        
        // The action type fills {remediationActionType}, then the data objects follow in template
        // order: file, storage, scan.
        Log.Information(successfullyAppliedRemediationActionMessage,
            new List<object> { objectRemediationAction.ObjectActionType }
                .Concat(objectLogInfo.DataObjects)
                .Concat(storageLogInfo.DataObjects)
                .Concat(scanLogInfo.DataObjects).ToArray());

        await context.ObjectRemediationLogService.LogAction(file, storage, scan, AuditLogLevel.Information, objectRemediationAction, remediationActionCompletedEvent.ActionDetails.ActionMetadata, cancellation);

        await PublishCompletedOnceAllActionsAreDone(context.RemediationStatusCachedProvider, context.Mediator,
            remediationActionCompletedEvent, file, storage, scan, workflowDto, accountDto, cancellation);
    }

    /// <summary>
    /// The file goes on (its next handler, or finished, which clears its cached actions) only once
    /// every action of the completed action's type is done; of concurrent completions, one claims it.
    /// </summary>
    private static async Task PublishCompletedOnceAllActionsAreDone(IRemediationStatusCachedProvider remediationStatusCachedProvider, IMediator mediator,
        RemediationActionCompletedEvent remediationActionCompletedEvent, FileDto file, NewStorage storage, ScanDto scan, WorkflowDto workflowDto, AccountDto accountDto, CancellationToken cancellationToken)
    {
        // Publishes nothing when any action of this type is still pending; the last completion to
        // arrive is the one that publishes.
        if (await remediationStatusCachedProvider.AreAllActionsCompleted(file.Id, (jalridex.mdss.core.infrastructure.RemediationType)remediationActionCompletedEvent.RemediationType, false, cancellationToken))
        {
            // Carries the event's ScanInstanceId, which may be null.
            await mediator.Publish(
                new RemediationCompletedNotification(file, storage, scan, workflowDto, accountDto, remediationActionCompletedEvent.ScanInstanceId),
                cancellationToken);
        }
    }

    /// <summary>
    /// Sends the post-process as an RPC and waits for its response; only a non-Success, non-Failed,
    /// non-Cancelled outcome is recorded on the action.
    /// </summary>
    private async Task HandleRemediationActionPostProcess(RemediationCompletedServiceContext context, RemediationActionCompletedEvent remediationActionCompletedEvent,
        FileDto file, NewStorage storage, ScanDto scan, ObjectRemediationActionDto objectRemediationAction, bool shouldDeleteMovedObject, CancellationToken cancellationToken = default)
    {
        var objectLogInfo = file.GetLogInfo();
        var storageLogInfo = storage.GetLogInfo();
        var scanLogInfo = scan.GetLogInfo();
        
        cancellationToken.ThrowIfCancellationRequested();
        
        string postProcessWasNotSuccessfulMessage = "Post-process did not succeed for " +
                                                    $"file {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template}.";
     
        // Any metadata that serializes to null throws FailedToCreateMessagesException before the
        // RPC is sent.
        RemediationActionPostProcessRpcResponse response = await _eventBus.PublishRpc<RemediationActionPostProcessRpcEvent, RemediationActionPostProcessRpcResponse>(
            new RemediationActionPostProcessRpcEvent()
            {
                ObjectMetadata = JsonParser<FileDto>.Serialize(file) ?? throw new FailedToCreateMessagesException(),
                StorageMetadata = JsonParser<NewStorage>.Serialize(storage) ?? throw new FailedToCreateMessagesException(),
                ScanMetadata = JsonParser<ScanDto>.Serialize(scan) ?? throw new FailedToCreateMessagesException(),
                Action = remediationActionCompletedEvent.ActionDetails.ActionType,
                RemediationMetadata = remediationActionCompletedEvent.ActionDetails.ActionMetadata,
                StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
                MessagePriority = scan.Priority,
                TenantId = remediationActionCompletedEvent.TenantId,
                ShouldDeleteMovedFile = shouldDeleteMovedObject
            }, cancellationToken);

        // Success needs no further handling; the action was already written as Completed.
        if (response.Result == RpcResponse.ResultType.Success)
        {
            return;
        }
        // Failed at RPC level means the post-process was not handled at all, so it surfaces as an
        // exception to the caller.
        if (response.Result == RpcResponse.ResultType.Failed)
        {
            throw new RpcInternalException($"RemediationActionPostProcess was not handled properly on file {file.GetLogInfo().GetRenderedMessage()}");
        }
        
        // Turns a cancelled post-process into an OperationCanceledException carrying the error
        // details as its message.
        if (response.PostProcessResult.Result == PostProcessRemediationResult.Cancelled)
        {
            throw new OperationCanceledException(response.PostProcessResult.RemediationError.Details);
        }
        
        // Every other post-process outcome is recorded as a warning, not as a failure of the
        // action.
        Log.Warning(postProcessWasNotSuccessfulMessage,
            [..objectLogInfo.DataObjects, ..storageLogInfo.DataObjects, ..scanLogInfo.DataObjects]);
        
        // The action keeps ObjectActionState Completed; only the error text is added to its
        // exceptions.
        objectRemediationAction.Exceptions.Add(response.PostProcessResult.RemediationError.Details 
                                               ?? "An error has occurred applying this remediation");
        
        // Writes the appended exception back so the audit entry made by the caller reflects it.
        await context.RemediationStatusCachedProvider.UpdateAction(file.Id, (jalridex.mdss.core.infrastructure.RemediationType)remediationActionCompletedEvent.RemediationType, objectRemediationAction, cancellationToken);
    }

    /// <summary>
    /// Waits before republishing the start event. The delay is read in seconds and converted to
    /// milliseconds; for example, 5 gives 5000 ms. Cancelling the token ends the wait with an
    /// exception.
    /// </summary>
    private async Task PublishRetryEvent(RemediationActionCompletedEvent remediationActionCompletedEvent, FileDto file, ScanDto scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        await Task.Delay(EnvironmentVariable.PollyRemediationRetryTime * 1000, cancellationToken);
        
        // The retry reuses the action metadata of the completed event unchanged.
        string metadata = remediationActionCompletedEvent.ActionDetails.ActionMetadata;
        
        await PublishStartEventWithIncrementedRetryCount(remediationActionCompletedEvent, file, scan, metadata, cancellationToken);
    }

    /// <summary>
    /// Builds a new start event for the same action id. File and scan are re-serialized from the
    /// loaded data, while storage and account metadata are copied from the completed event.
    /// </summary>
    private async Task PublishStartEventWithIncrementedRetryCount(RemediationActionCompletedEvent remediationActionCompletedEvent,
        FileDto file, ScanDto scan, string metadata, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var objectLogInfo = file.GetLogInfo();
        var scanLogInfo = scan.GetLogInfo();
        Log.Information("Started retry for file " + objectLogInfo.Template + " of scan " + scanLogInfo.Template,
            [..objectLogInfo.DataObjects, ..scanLogInfo.DataObjects]);

        // Serialization that returns null yields an empty string here, unlike the post-process
        // path, which throws. The prefix increment also updates the completed event itself; for
        // example, RetryCount 2 becomes 3 in both.
        await _eventBus.PublishRemediationActionStartEvent(new RemediationActionStartEvent
        {
            ObjectId = remediationActionCompletedEvent.ObjectId,
            ObjectMetadata = JsonParser<FileDto>.Serialize(file) ?? string.Empty,
            ScanMetadata = JsonParser<ScanDto>.Serialize(scan) ?? string.Empty,
            StorageMetadata = remediationActionCompletedEvent.StorageMetadata,
            AccountMetadata = remediationActionCompletedEvent.AccountMetadata,
            StorageProtocolType = remediationActionCompletedEvent.StorageProtocolType,
            RetryCount = ++remediationActionCompletedEvent.RetryCount,
            MessagePriority = scan.Priority,
            ScanInstanceId = remediationActionCompletedEvent.ScanInstanceId,
            TenantId = remediationActionCompletedEvent.TenantId,
            ActionDetails = new RemediationActionDetails
            {
                ActionId = remediationActionCompletedEvent.ActionDetails.ActionId,
                ActionType = remediationActionCompletedEvent.ActionDetails.ActionType,
                ActionMetadata = metadata
            },
            RemediationType = remediationActionCompletedEvent.RemediationType
        }, cancellationToken);
    }

    /// <summary>
    /// Audit-logs at Error, writes an error log that includes the failure details, then runs the
    /// same completion check as the other paths.
    /// </summary>
    private static async Task HandleRemediationFailed(IObjectRemediationLogService objectRemediationLogService, IRemediationStatusCachedProvider remediationStatusCachedProvider, IMediator mediator, RemediationActionCompletedEvent remediationActionCompletedEvent, FileDto file, NewStorage storage, ScanDto scan, WorkflowDto workflowDto, AccountDto accountDto, 
        ObjectRemediationActionDto objectRemediationAction, CancellationToken cancellationToken)
    {
        var objectLogInfo = file.GetLogInfo();
        var storageLogInfo = storage.GetLogInfo();
        var scanLogInfo = scan.GetLogInfo();

        await objectRemediationLogService.LogAction(file, storage, scan, AuditLogLevel.Error, objectRemediationAction, remediationActionCompletedEvent.ActionDetails.ActionMetadata, cancellationToken);

        // The error details are appended to the message text itself, after the three templates,
        // rather than passed as a log property.
        string remediationNotAppliedMessage = "Remediation of " +
                                              $"file {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template} has failed." +
                                              $"({remediationActionCompletedEvent.RemediationError.Details})";
        
        Log.Error(remediationNotAppliedMessage, [..objectLogInfo.DataObjects, ..storageLogInfo.DataObjects, ..scanLogInfo.DataObjects]);
        
        await PublishCompletedOnceAllActionsAreDone(remediationStatusCachedProvider, mediator,
            remediationActionCompletedEvent, file, storage, scan, workflowDto, accountDto, cancellationToken);
    }
}
