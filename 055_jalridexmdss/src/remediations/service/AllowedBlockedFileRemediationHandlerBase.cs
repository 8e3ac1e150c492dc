/*
 * Serves as the shared base for handlers that turn a scanned file's configured remediations into
 * remediation action start events on the event bus. A subclass's ConfigurePendingRemediation fills
 * RemediationDataContexts. TriggerRemediation later reloads the file, reads the cached action
 * states and sends each context to the keep, copy, delete or move path by its handling type. Each
 * path publishes one RemediationActionStartEvent, and copy, move and keep first publish a
 * pre-process event. A failing context is marked Failed and collected while the other contexts
 * still run. Cancellation passes through unwrapped.
 */
using jalridex.mdcs.common;
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Subclasses supply the remediation type, the handler and span names, the text used in messages,
/// and the mapping from handling type to action type.
/// </summary>
internal abstract class AllowedBlockedFileRemediationHandlerBase : RemediationHandler, IFileRemediationHandler
{
    #region Members

    /// <summary>
    /// Supplies the TenantId set on each start event built here, and is passed on to the
    /// pre-process publish.
    /// </summary>
    private readonly IEventBusTenantProvider _eventBusTenantProvider;
    protected readonly IEventBusService EventBusService;
    protected readonly IObjectInformationRetriever ObjectInformationRetriever;
    protected readonly IObjectRemediationLogService ObjectRemediationLogService;
    protected readonly IWriteThroughCachedProvider<FileDto> FileCachedProvider;
    protected readonly IReadCachedProvider<NewStorage> StorageCachedProvider;
    protected readonly IReadCachedProvider<AccountDto> AccountDtoCachedProvider;
    protected readonly IInitRemediationDataHelper InitRemediationDataHelper;
    /// <summary>
    /// Per-instance state shared between ConfigurePendingRemediation, which assigns it, and
    /// TriggerRemediation, which reads it. Each configure call replaces the whole sequence rather
    /// than appending to it.
    /// </summary>
    protected IEnumerable<RemediationDataContext> RemediationDataContexts;

    /// <summary>
    /// Drives IsApplicable and HandledRemediationTypes, and is cast to int on every published
    /// event.
    /// </summary>
    protected abstract RemediationType RemediationType { get; }
    protected abstract string HandlerName { get; }
    protected abstract string TriggerRemediationSpanName { get; }
    protected abstract string ConfigurePendingRemediationSpanName { get; }
    /// <summary>
    /// Only interpolated into exception and skip messages, and passed to the storage lookup
    /// helpers.
    /// </summary>
    protected abstract string RemediationTypeString { get; }

    #endregion

    protected AllowedBlockedFileRemediationHandlerBase(
        IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        IObjectInformationRetriever objectInformationRetriever, IObjectRemediationLogService objectRemediationLogService,
        IReadCachedProvider<NewStorage> storageCachedProvider, IReadCachedProvider<AccountDto> accountDtoCachedProvider,
        IInitRemediationDataHelper initRemediationDataHelper,
        IRemediationStatusCachedProvider remediationStatusCachedProvider, ITraceService traceService) : base(remediationStatusCachedProvider, traceService)
    {
        _eventBusTenantProvider = eventBusTenantProvider;
        EventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        ObjectInformationRetriever = objectInformationRetriever ?? throw new ArgumentNullException(nameof(objectInformationRetriever));
        ObjectRemediationLogService = objectRemediationLogService ?? throw new ArgumentNullException(nameof(objectRemediationLogService));
        FileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));
        StorageCachedProvider = storageCachedProvider ?? throw new ArgumentNullException(nameof(storageCachedProvider));
        AccountDtoCachedProvider = accountDtoCachedProvider ?? throw new ArgumentNullException(nameof(accountDtoCachedProvider));
        InitRemediationDataHelper = initRemediationDataHelper ?? throw new ArgumentNullException(nameof(initRemediationDataHelper));
        // Starts empty, so TriggerRemediation before any configure call loops over nothing and
        // returns without error.
        RemediationDataContexts = [];
    }

    #region Public Members

    public string HandlerIdentifier => HandlerName;
    /// <summary>
    /// Disabled remediations of this type do not count. For example, a workflow with a disabled
    /// remediation of this type and an enabled one of another type returns false.
    /// </summary>
    public bool IsApplicable(WorkflowDto workflowDto)
    {
        return workflowDto.Remediations.Any(r => r is { IsEnabled: true, Type: var t } && t == RemediationType);
    }

    /// <summary>
    /// A single-element list holding this handler's own type.
    /// </summary>
    public IReadOnlyList<RemediationType> HandledRemediationTypes => [RemediationType];

    protected override async Task TriggerRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        CancellationToken cancellationToken)
    {
        // The span is disposed when the method exits, including when it throws.
        using var tracer = TraceService.StartActiveSpan(TriggerRemediationSpanName);

        try
        {
            // Re-reads the file by Id so later steps use the cached record, not the caller's
            // instance. A missing record throws MissingDbRecordException, which the catch below
            // wraps. The message there still uses the caller's file, because the assignment never
            // happened.
            file = await FileCachedProvider.GetById(file.Id, cancellationToken)
                   ?? throw new MissingDbRecordException(
                       $"Failed to process {RemediationTypeString} file remediation because db record is missing: File with ID {file.Id}",
                       MissingPrerequisite.File);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new RemediationHandlerException($"{HandlerName} error: failed to refresh file {file.Id}", ex);
        }

        IReadOnlyList<ObjectRemediationActionDto> cachedActions;
        try
        {
            // This snapshot only feeds isCdrDependentAction. Move and delete read the actions
            // again in CheckFailedOrNotAppliedSanitization.
            cachedActions = await RemediationStatusCachedProvider.GetAllActions(file.Id, cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            throw new RemediationHandlerException($"{HandlerName} error: failed to load cached actions for file {file.Id}", ex);
        }

        // True when any sanitized-type action already succeeded. The flag is handed to every path
        // and ends up in the keep and delete metadata and in the move/copy metadata builder.
        var isCdrDependentAction = cachedActions.Any(o =>
            o.ObjectActionType.IsSanitizedType() &&
            o.ObjectActionState == ObjectActionState.Success);

        var exceptions = new List<Exception>();
        // Contexts already marked SkippedDueToPendingRemediation are not dispatched at all.
        foreach (var remediationDataContext in
                 RemediationDataContexts.Where(r => r.ObjectRemediationAction.ObjectActionState != ObjectActionState.SkippedDueToPendingRemediation))
        {
            // Checked between contexts, so a cancellation stops the remaining ones. The catch
            // filter lets OperationCanceledException escape without any context being marked
            // Failed.
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                // Any other exception lands in the catch, including the
                // RemediationSkippedException thrown by the sanitization check and the
                // out-of-range error from the dispatch switch.
                await HandleRemediationByType(file, accountDto, storage, scan, remediationDataContext, isCdrDependentAction, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Marked Failed before the audit entry, whatever the token; an audit entry that
                // cannot be written neither replaces the error nor stops the other actions.
                await HandleRemediationFailure(file, storage, scan, remediationDataContext, ex, ObjectActionState.Failed,
                    ObjectRemediationLogService, AuditLogLevel.Warning, cancellationToken);
                // Collected rather than rethrown, so one failing context does not keep the others
                // from being published.
                exceptions.Add(ex);
            }
        }

        // Runs only after every context has been tried. For example, with 3 contexts and 2
        // failures, the message reads "2 remediation action(s) failed" and wraps both in one
        // AggregateException.
        if (exceptions.Count > 0)
        {
            throw new RemediationHandlerException(
                $"{HandlerName} error: {exceptions.Count} remediation action(s) failed",
                new AggregateException(exceptions));
        }
    }

    /// <summary>
    /// Called here only with Move, Copy and Keep. Delete always uses the fixed
    /// RemediationActionType.Delete.
    /// </summary>
    protected abstract RemediationActionType GetMoveCopyActionType(RemediationHandlingType handlingType);

    public abstract Task<bool> ConfigurePendingRemediation(FileDto fileDto, AccountDto accountDto, NewStorage storageDto,
        WorkflowDto workflowDto, ScanDto scanDto,
        string? scanInstanceId = null,
        CancellationToken cancellationToken = default);

    #endregion

    #region Private Members

    private async Task HandleRemediationByType(FileDto fileDto, AccountDto accountDto, NewStorage storage, ScanDto scan, RemediationDataContext remediationDataContext, bool isCdrDependentAction, CancellationToken cancellationToken)
    {
        // Any handling type other than the four cases throws ArgumentOutOfRangeException, which
        // TriggerRemediation records as a failed context.
        switch (remediationDataContext.Remediation.HandlingType)
        {
            case RemediationHandlingType.Keep:
                await HandleKeepRemediation(fileDto, accountDto, storage, scan, remediationDataContext, isCdrDependentAction, cancellationToken);
                break;
            case RemediationHandlingType.Copy:
                await HandleCopyRemediation(fileDto, accountDto, storage, scan, remediationDataContext, isCdrDependentAction, cancellationToken);
                break;
            case RemediationHandlingType.Delete:
                await HandleDeleteRemediation(fileDto, accountDto, storage, scan, remediationDataContext, isCdrDependentAction, cancellationToken);
                break;
            case RemediationHandlingType.Move:
                await HandleMoveRemediation(fileDto, accountDto, storage, scan, remediationDataContext, isCdrDependentAction, cancellationToken);
                break;
            default:
                throw new ArgumentOutOfRangeException(typeof(RemediationHandlingType).ToString(), remediationDataContext.Remediation.HandlingType, "Remediation handling type is out of range.");
        }
    }

    private async Task HandleMoveRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        RemediationDataContext remediationDataContext, bool isCdrDependentAction,
        CancellationToken cancellationToken)
    {
        // Move and delete run this sanitization guard before publishing anything. Copy and keep do
        // not.
        await CheckFailedOrNotAppliedSanitization(file, remediationDataContext, cancellationToken);

        await HandleFileMoveCopyRemediation(file, accountDto, storage, scan, remediationDataContext,
            isCdrDependentAction, GetMoveCopyActionType(RemediationHandlingType.Move), cancellationToken);
    }

    private async Task CheckFailedOrNotAppliedSanitization(FileDto file, RemediationDataContext remediationDataContext,
        CancellationToken cancellationToken)
    {
        // Reads the actions fresh rather than reusing TriggerRemediation's snapshot.
        var cachedActions = await RemediationStatusCachedProvider.GetAllActions(file.Id, cancellationToken);

        // On failed or not-applied sanitization, the context is first marked cannot-be-applied,
        // then the skip exception is thrown. This means no event is published for it.
        if (ObjectHasFailedOrNotAppliedSanitization(cachedActions))
        {
            await UpdateRemediationActions(remediationDataContext, cancellationToken);
            throw new RemediationSkippedException(
                $"File has failed sanitization or could not be applied. Skipping {RemediationTypeString} file remediation");
        }
    }

    private async Task HandleDeleteRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        RemediationDataContext remediationDataContext, bool isCdrDependentAction,
        CancellationToken cancellationToken)
    {
        await CheckFailedOrNotAppliedSanitization(file, remediationDataContext, cancellationToken);

        // Delete serializes the full source objects directly, unlike move/copy and keep, which use
        // JsonMetadataHelper.
        var scanMetadata = JsonParser<ScanDto>.Serialize(scan);
        var storageMetadata = JsonParser<NewStorage>.Serialize(storage);
        var sourceObjectMetadata = JsonParser<FileBaseDto>.Serialize(file);
        var accountMetadata = JsonParser<AccountDto>.Serialize(accountDto);

        // If any of the four serialized values is null, empty or whitespace, the whole message is
        // abandoned.
        if (string.IsNullOrWhiteSpace(sourceObjectMetadata) || string.IsNullOrWhiteSpace(scanMetadata) ||
            string.IsNullOrWhiteSpace(storageMetadata) || string.IsNullOrWhiteSpace(accountMetadata))
        {
            throw new FailedToCreateMessagesException();
        }

        // Targets the source storage and account, and publishes no pre-process event first.
        var handlerMessage = new RemediationActionStartEvent
        {
            ObjectId = file.Id,
            ObjectMetadata = sourceObjectMetadata,
            ScanMetadata = scanMetadata,
            StorageMetadata = storageMetadata,
            AccountMetadata = accountMetadata,
            StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
            MessagePriority = scan.Priority,
            ScanInstanceId = remediationDataContext.ScanInstanceId,
            TenantId = _eventBusTenantProvider.TenantId,
            ActionDetails = new RemediationActionDetails
            {
                ActionType = RemediationActionType.Delete,
                ActionMetadata = JsonParser<FileDeleteMetadata>.Serialize(new(isCdrDependentAction)) ?? throw new FailedToCreateMessagesException(),
                ActionId = remediationDataContext.ObjectRemediationAction.Id
            },
            RemediationType = (int)RemediationType
        };

        await EventBusService.PublishRemediationActionStartEvent(handlerMessage, cancellationToken);
    }

    private async Task HandleCopyRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        RemediationDataContext remediationDataContext, bool isCdrDependentAction, CancellationToken cancellationToken)
    {
        // Shares the move path but skips the sanitization guard.
        await HandleFileMoveCopyRemediation(file, accountDto, storage, scan, remediationDataContext,
            isCdrDependentAction, GetMoveCopyActionType(RemediationHandlingType.Copy), cancellationToken);
    }

    private async Task HandleFileMoveCopyRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        RemediationDataContext remediationDataContext, bool isCdrDependentAction, RemediationActionType actionType,
        CancellationToken cancellationToken)
    {
        // The remediation's Configuration JSON must deserialize; a null result throws
        // FailedToCreateMessagesException.
        var fileRemediationConfig = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediationDataContext.Remediation.Configuration)
                                    ?? throw new FailedToCreateMessagesException();

        var destinationStorageId = fileRemediationConfig.DestinationStorageInformation.Id;

        // The destination account is resolved from the destination storage's AccountId, not from
        // the source account.
        var destinationStorage = await RemediationHandlerHelpers.GetStorageById(StorageCachedProvider, destinationStorageId, RemediationTypeString, cancellationToken);
        var destinationAccount = await GetAccountDtoById(destinationStorage.AccountId, cancellationToken);
        var destinationStorageType = destinationStorage.StorageType.ProtocolType;

        var objectInformationResponse = await ObjectInformationRetriever.Retrieve(storage, accountDto, file, cancellationToken);
        // When KeepFolderStructure is true, the name comes from the retriever's folder-structured
        // name; otherwise it is the file's bare Name.
        var objectName = fileRemediationConfig.KeepFolderStructure
            ? objectInformationResponse.ObjectNameWithFolderStructure
            : file.Name;

        // The clone carries the chosen name and is what gets serialized as objectMetadata. The
        // reloaded file still supplies ObjectId and the source-side arguments.
        var clonedObject = file.CloneToFileBase(objectName);

        var (destinationStorageMetadata, destinationAccountMetadata, objectMetadata, scanMetadata, sourceStorageMetadata, sourceAccountMetadata)
            = JsonMetadataHelper.BuildMetadataFields(destinationStorage, destinationAccount, (FileBaseDto)clonedObject, scan, storage, accountDto);

        // The pre-process event uses source-side metadata, and its response is fed into the action
        // metadata below.
        var preProcessResponse = await RemediationHandlerHelpers.PublishPreProcessEvent(
            file, storage, remediationDataContext, scan,
            scanMetadata, sourceStorageMetadata, sourceAccountMetadata,
            EventBusService, _eventBusTenantProvider, RemediationType, cancellationToken);

        var remediationMetadata = CreateRemediationMetadata(file, storage, objectInformationResponse, objectName,
            destinationStorageMetadata, destinationAccountMetadata,
            sourceStorageMetadata, sourceAccountMetadata,
            preProcessResponse, fileRemediationConfig, isCdrDependentAction);

        // Unlike keep and delete, this event carries the destination storage and account metadata
        // and the destination protocol type.
        var handlerMessage = new RemediationActionStartEvent
        {
            ObjectId = file.Id,
            ObjectMetadata = objectMetadata,
            ScanMetadata = scanMetadata,
            StorageMetadata = destinationStorageMetadata,
            AccountMetadata = destinationAccountMetadata,
            StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(destinationStorageType),
            MessagePriority = scan.Priority,
            ScanInstanceId = remediationDataContext.ScanInstanceId,
            TenantId = _eventBusTenantProvider.TenantId,
            ActionDetails = new RemediationActionDetails
            {
                ActionType = actionType,
                ActionMetadata = remediationMetadata,
                ActionId = remediationDataContext.ObjectRemediationAction.Id
            },
            RemediationType = (int)RemediationType
        };

        await EventBusService.PublishRemediationActionStartEvent(handlerMessage, cancellationToken);
    }

    private async Task HandleKeepRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        RemediationDataContext remediationDataContext,
        bool isCdrDependentAction, CancellationToken cancellationToken)
    {
        // Keep stays on the source side, so only source storage and account metadata are built.
        var (objectMetadata, scanMetadata, sourceStorageMetadata, sourceAccountMetadata)
            = JsonMetadataHelper.BuildMetadataFields((FileBaseDto)file, scan, storage, accountDto);

        var preProcessResponse = await RemediationHandlerHelpers.PublishPreProcessEvent(
            file, storage, remediationDataContext, scan,
            scanMetadata, sourceStorageMetadata, sourceAccountMetadata,
            EventBusService, _eventBusTenantProvider, RemediationType, cancellationToken);

        var keepHandlerMessage = new RemediationActionStartEvent
        {
            ObjectId = file.Id,
            ObjectMetadata = objectMetadata,
            ScanMetadata = scanMetadata,
            StorageMetadata = sourceStorageMetadata,
            AccountMetadata = sourceAccountMetadata,
            StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
            MessagePriority = scan.Priority,
            ScanInstanceId = remediationDataContext.ScanInstanceId,
            TenantId = _eventBusTenantProvider.TenantId,
            ActionDetails = new RemediationActionDetails
            {
                ActionType = GetMoveCopyActionType(RemediationHandlingType.Keep),
                ActionMetadata = JsonParser<FileKeepMetadata>.Serialize(new(isCdrDependentAction, preProcessResponse.PreProcessResult.TagMetadata)) ?? throw new FailedToCreateMessagesException(),
                ActionId = remediationDataContext.ObjectRemediationAction.Id
            },
            RemediationType = (int)RemediationType
        };

        await EventBusService.PublishRemediationActionStartEvent(keepHandlerMessage, cancellationToken);
    }

    protected async Task<AccountDto> GetAccountDtoById(string accountId, CancellationToken cancellationToken)
    {
        // Cancellation is checked before the cache lookup. A missing account throws
        // MissingDbRecordException tagged with the Account prerequisite.
        cancellationToken.ThrowIfCancellationRequested();

        var accountDto = await AccountDtoCachedProvider.GetById(accountId, cancellationToken)
                         ?? throw new MissingDbRecordException(
                             $"Failed to process move {RemediationTypeString} because db record is missing: Account with ID {accountId}",
                             MissingPrerequisite.Account);

        return accountDto;
    }

    /// <summary>
    /// Marks the context cannot-be-applied through the helper. Used by the sanitization guard and
    /// by subclass configuration.
    /// </summary>
    protected async Task UpdateRemediationActions(RemediationDataContext remediationDataContext, CancellationToken cancellationToken = default)
    {
        await RemediationHandlerHelpers.UpdateRemediationActionCannotBeApplied(remediationDataContext, RemediationStatusCachedProvider, cancellationToken);
    }

    protected static bool ObjectHasSkippedSanitizationInRealTimeScan(
        IReadOnlyList<ObjectRemediationActionDto> cachedActions,
        ScanType scanType)
    {
        // Only RealTime scans can return true. Every other scan type yields false whatever the
        // cached actions hold.
        return scanType == ScanType.RealTime && ObjectHasSkippedSanitization(cachedActions);
    }
    #endregion
}
