/*
 * Derived handlers implement TriggerRemediation and use the protected helpers around it. The
 * static predicates scan a file's cached remediation actions to decide whether it was already
 * moved or deleted, or how its sanitization ended. The failure helpers first update the action
 * held in the shared remediation context, then write it to the status cache, and only after that
 * attempt the audit entry. CreateRemediationMetadata packs move or copy details into one JSON
 * string. The marker interfaces at the end give each handler kind its own type while all remain
 * IFileRemediationHandler.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.optel;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Base of the file remediation handlers: HandleObjectScannedEvent runs the handler's
/// TriggerRemediation; the helpers read and update the per-file action status cache.
/// </summary>
internal abstract class RemediationHandler(IRemediationStatusCachedProvider remediationStatusCachedProvider, ITraceService traceService)
{
    /// <summary>
    /// Null is rejected here, while TraceService below is stored as passed, with no null check.
    /// </summary>
    protected readonly IRemediationStatusCachedProvider RemediationStatusCachedProvider =
        remediationStatusCachedProvider ?? throw new ArgumentNullException(nameof(remediationStatusCachedProvider));
    protected readonly ITraceService TraceService = traceService;

    public Task HandleObjectScannedEvent(FileDto fileDto, AccountDto accountDto, NewStorage storageDto, ScanDto scanDto,
        CancellationToken cancellationToken = default)
        => TriggerRemediation(fileDto, accountDto, storageDto, scanDto, cancellationToken);

    protected abstract Task TriggerRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        CancellationToken cancellationToken);

    /// <summary>
    /// Any of these types counts as the file having left its place or been removed. For example, a
    /// SoftDelete in state Success counts, but an AllowedMoved in state Failed does not.
    /// </summary>
    private static readonly ObjectActionType[] MoveOrDeleteTypes =
    [
        ObjectActionType.AllowedMoved, ObjectActionType.BlockedMoved, ObjectActionType.BlockedDelete,
        ObjectActionType.AllowedSanitizedMoved, ObjectActionType.AllowedSanitizedDeleted, ObjectActionType.AllowedDeleted,
        ObjectActionType.BlockedSanitizedMoved, ObjectActionType.BlockedSanitizedDeleted,
        ObjectActionType.DiscoveredMoved, ObjectActionType.DiscoveredDelete,
        ObjectActionType.SoftDelete, ObjectActionType.PackageDelete
    ];

    /// <summary>
    /// Both conditions must hold on the same action, and an empty sequence gives false. Being
    /// internal rather than protected, it is callable outside the handler hierarchy within the
    /// assembly.
    /// </summary>
    internal static bool ObjectIsMovedOrDeleted(IEnumerable<ObjectRemediationActionDto> cachedActions) =>
        cachedActions.Any(a => a.ObjectActionState == ObjectActionState.Success && MoveOrDeleteTypes.Contains(a.ObjectActionType));

    /// <summary>
    /// The IsSanitizedType check stops a SanitizationSkipped state on some other action type from
    /// counting.
    /// </summary>
    protected static bool ObjectHasSkippedSanitization(IEnumerable<ObjectRemediationActionDto> cachedActions) =>
        cachedActions.Any(a => a.ObjectActionType.IsSanitizedType() && a.ObjectActionState == ObjectActionState.SanitizationSkipped);

    /// <summary>
    /// SanitizationSkipped is deliberately not matched here, so callers can tell a skipped
    /// sanitization apart from a failed one.
    /// </summary>
    protected static bool ObjectHasFailedOrNotAppliedSanitization(IEnumerable<ObjectRemediationActionDto> cachedActions) =>
        cachedActions.Any(a => a.ObjectActionType.IsSanitizedType() &&
                               a.ObjectActionState is ObjectActionState.Failed or ObjectActionState.CannotBeApplied);

    /// <summary>
    /// Records the failure on the context's action and writes it to the status cache.
    /// </summary>
    protected async Task HandleRemediationException(FileDto file, RemediationDataContextBase remediationDataContext,
        Exception exception, ObjectActionState state, CancellationToken cancellationToken)
    {
        // The context's own action is changed, so the caller's context and the cached copy hold
        // the same state after the write.
        remediationDataContext.ObjectRemediationAction.ObjectActionState = state;
        // Only the message is kept. Each call appends another one, so earlier failures recorded on
        // the same action stay in the list.
        remediationDataContext.ObjectRemediationAction.Exceptions.Add(exception.Message);
        // The cache entry is addressed by file id together with remediation type.
        await RemediationStatusCachedProvider.UpdateAction(file.Id, remediationDataContext.Remediation.Type,
            remediationDataContext.ObjectRemediationAction, cancellationToken);
    }

    /// <summary>
    /// Records the failure whatever the token, then writes its audit entry; an audit entry that
    /// cannot be written is logged and does not replace the failure.
    /// </summary>
    protected async Task HandleRemediationFailure(FileDto file, NewStorage storage, ScanDto scan,
        RemediationDataContextBase remediationDataContext, Exception exception, ObjectActionState state,
        IObjectRemediationLogService objectRemediationLogService, AuditLogLevel auditLogLevel, CancellationToken cancellationToken)
    {
        // CancellationToken.None lets the failure state reach the cache even after cancellation;
        // the caller's token governs only the audit write.
        await HandleRemediationException(file, remediationDataContext, exception, state, CancellationToken.None);
        try
        {
            await objectRemediationLogService.LogAction(file, storage, scan, auditLogLevel, remediationDataContext.Remediation, "", cancellationToken);
        }
        catch (Exception logException) when (logException is not OperationCanceledException)
        {
            // Because of the filter, OperationCanceledException still propagates, while any other
            // audit error is logged here.
            Serilog.Log.Error(logException, "The audit entry of the failed remediation of file {FileId} could not be written", file.Id);
        }
    }

    /// <summary>
    /// TagMetadata is null when the preprocess response has no result. A null from serialization is
    /// turned into FailedToCreateMessagesException.
    /// </summary>
    protected static string CreateRemediationMetadata(FileDto file, NewStorage storage,
        GetObjectInformationResponse objectInformationResponse, string objectName,
        string destinationStorageMetadata, string destinationAccountMetadata,
        string sourceStorageMetadata, string sourceAccountMetadata,
        RemediationActionPreProcessRpcResponse preProcessResponse, MoveCopyRemediationConfigDto fileRemediationConfig,
        bool isCdrDependentAction = false)
        => JsonParser<FileMoveCopyMetadata>.Serialize(new FileMoveCopyMetadata
           {
               ObjectDownloadInformation = objectInformationResponse.DownloadObjectInformation,
               SourceStorageMetadata = sourceStorageMetadata,
               DestinationStorageMetadata = destinationStorageMetadata,
               OriginalObjectPath = file.Path,
               RelativeObjectName = objectName,
               TagMetadata = preProcessResponse.PreProcessResult?.TagMetadata,
               DestinationAccountMetadata = destinationAccountMetadata,
               SourceAccountMetadata = sourceAccountMetadata,
               IsCdrDependentAction = isCdrDependentAction,
               DestinationUserId = fileRemediationConfig.UserId
           }) ?? throw new FailedToCreateMessagesException();
}

/// <summary>
/// Thrown by a handler when one of its remediation steps fails; Request is the handler data
/// that failed, when there is one.
/// </summary>
internal sealed class RemediationHandlerException(string message, Exception? innerException = null)
    : Exception(message, innerException)
{
    /// <summary>
    /// Set through an initializer, and left null when no handler data is attached.
    /// </summary>
    public object? Request { get; init; }
}

/// <summary>
/// Thrown when a remediation is deliberately not applied to the file.
/// </summary>
internal sealed class RemediationSkippedException(string message) : Exception(message)
{
    /// <summary>
    /// Holds the same text as Message.
    /// </summary>
    public string SkipReason { get; } = message;
}

/// <summary>
/// These marker interfaces add no members. They let each handler kind be injected as a separate
/// dependency, as the manager factory does.
/// </summary>
internal interface IAllowedFileRemediationHandler : IFileRemediationHandler;
internal interface IBlockedFileRemediationHandler : IFileRemediationHandler;
internal interface ISanitizedRemediationHandler : IFileRemediationHandler;
internal interface IObjectTaggerHandler : IFileRemediationHandler;
internal interface IScanFileVersionsRemediationHandler : IFileRemediationHandler;
internal interface IDiscoveredFileRemediationHandler : IFileRemediationHandler;
