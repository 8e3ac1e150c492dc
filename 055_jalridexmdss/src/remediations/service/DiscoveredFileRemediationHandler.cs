/*
 * Decides whether a file's discovery (copy/move-only) remediations can run, then turns each one
 * into an event-bus start event. ConfigurePendingRemediation loads the remediation contexts into
 * an instance field. It marks a context as not applicable when its destination storage is disabled
 * or the file was already moved or deleted, and reports whether every context survived.
 * TriggerRemediation later walks that same field, so it only acts after configuration on the same
 * instance. For each non-cancelled context it re-reads the file, builds JSON metadata and
 * publishes a delete, move/copy or sanitized-copy start event; any failure marks that action
 * Failed and ends the loop.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdss.remediations;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Handler for discovery (CopyMoveOnly) remediation actions.
/// </summary>
internal class DiscoveredFileRemediationHandler(
    IEventBusService eventBusService,
    IWriteThroughCachedProvider<FileDto> fileCachedProvider,
    IReadCachedProvider<NewStorage> storageCachedProvider,
    IReadCachedProvider<AccountDto> accountDtoCachedProvider,
    IObjectRemediationLogService objectRemediationLogService,
    IObjectInformationRetriever objectInformationRetriever, 
    IInitRemediationDataHelper initRemediationDataHelper,
    IRemediationStatusCachedProvider remediationStatusCachedProvider, 
    ITraceService traceService,
    IEventBusTenantProvider eventBusTenantProvider)
    : RemediationHandler(remediationStatusCachedProvider, traceService), IDiscoveredFileRemediationHandler
{
    /// <summary>
    /// Supplies the tenant id stamped on every start event this handler publishes.
    /// </summary>
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;
    /// <summary>
    /// Holds the contexts from the latest ConfigurePendingRemediation call and is the only link to
    /// TriggerRemediation. Because it starts empty, triggering before configuring publishes
    /// nothing. Configuring again replaces the previous contexts.
    /// </summary>
    private IEnumerable<DiscoveryRemediationDataContext> _remediationDataContexts = [];

    /// <summary>
    ///     Gets the identifier of this handler.
    /// </summary>
    public string HandlerIdentifier => "DiscoveredFileRemediationHandler";

    /// <summary>
    ///     Returns true when the workflow has an enabled discovery (CopyMoveOnly) remediation.
    /// </summary>
    public bool IsApplicable(WorkflowDto workflowDto) =>
        workflowDto.Remediations.Any(r => r is { Type: RemediationType.CopyMoveOnly, IsEnabled: true });

    /// <inheritdoc />
    public IReadOnlyList<RemediationType> HandledRemediationTypes { get; } = [RemediationType.CopyMoveOnly];

    /// <inheritdoc />
    public async Task<bool> ConfigurePendingRemediation(FileDto fileDto,
        AccountDto accountDto,
        NewStorage storageDto,
        WorkflowDto workflowDto,
        ScanDto scanDto,
        string? scanInstanceId = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = TraceService.StartActiveSpan("ConfigureDiscoveredPendingRemediation");
        // Starts true and can only flip to false, so one rejected context makes the whole call
        // return false even when the others are fine. With no contexts at all, the call returns
        // true.
        var isRemediationScheduled = true;
        _remediationDataContexts = await initRemediationDataHelper.InitializeDiscoveredRemediations(fileDto, workflowDto, cancellationToken);
        // Fetched once before the loop and reused for every context, since the moved-or-deleted
        // check depends only on the file.
        var cachedActions = await RemediationStatusCachedProvider.GetAllActions(fileDto.Id, cancellationToken);
        foreach (var remediationDataContext in _remediationDataContexts)
        {
            // A context with a disabled destination is marked cannot-be-applied and skipped, so
            // the moved-or-deleted check is never reached for it.
            if (await RemediationHandlerHelpers.IsDestinationStorageDisabled(remediationDataContext, storageCachedProvider, "discovered", cancellationToken))
            {
                await UpdateRemediationActions(remediationDataContext, cancellationToken);
                isRemediationScheduled = false;
                continue;
            }

            // Runs on the same cached actions in each iteration, so it gives the same answer for
            // every context and, when true, marks each remaining one. For example, with two
            // contexts where the first destination is disabled and the file was not moved, only
            // the first is marked, yet the call returns false.
            if (RemediationHandler.ObjectIsMovedOrDeleted(cachedActions))
            {
                await UpdateRemediationActions(remediationDataContext, cancellationToken);
                isRemediationScheduled = false;
            }
        }

        return isRemediationScheduled;
    }

    /// <summary>
    ///     Triggers every discovery remediation context and publishes the produced events.
    /// </summary>
    protected override async Task TriggerRemediation(FileDto file,
        AccountDto accountDto,
        NewStorage storage,
        ScanDto scan,
        CancellationToken cancellationToken)
    {
        // The span wraps the whole trigger loop, not each individual context.
        using var tracer = TraceService.StartActiveSpan("DiscoveredFileTriggerRemediation");
        // Cancelled remediation actions are skipped
        foreach (var remediationDataContext in _remediationDataContexts.Where(r => r.ObjectRemediationAction.ObjectActionState != ObjectActionState.Cancelled))
        {
            // Checked per context and outside the try. A cancelled token therefore stops before
            // the next context without marking anything Failed.
            cancellationToken.ThrowIfCancellationRequested();
            // Re-read on every iteration so each event carries the current record, and the
            // reassigned value is also what the failure handler receives. This throw happens
            // outside the try, so a missing record propagates without marking the action Failed.
            file = await fileCachedProvider.GetById(file.Id, cancellationToken)
                   ?? throw new MissingDbRecordException(
                       $"Failed to process blocked file remediation because db record is missing: File with ID {file.Id}");
            try
            {
                switch (remediationDataContext.Remediation.HandlingType)
                {
                    case RemediationHandlingType.Delete:
                    {
                        // Deletion acts on the original, so all metadata describes the source
                        // file, scan, storage and account. The file is serialized as its
                        // FileBaseDto form.
                        var scanMetadata = JsonParser<ScanDto>.Serialize(scan);
                        var sourceStorageMetadata = JsonParser<NewStorage>.Serialize(storage);
                        var objectMetadata = JsonParser<FileBaseDto>.Serialize(file);
                        var sourceAccountMetadata = JsonParser<AccountDto>.Serialize(accountDto);
                        // Empty or whitespace output from any serialization aborts with
                        // FailedToCreateMessagesException, which the catch turns into a Failed
                        // action.
                        if (string.IsNullOrWhiteSpace(objectMetadata)
                            || string.IsNullOrWhiteSpace(scanMetadata)
                            || string.IsNullOrWhiteSpace(sourceStorageMetadata)
                            || string.IsNullOrWhiteSpace(sourceAccountMetadata))
                        {
                            throw new FailedToCreateMessagesException();
                        }
                        // The action id inside ActionDetails ties the published event back to the
                        // tracked remediation action.
                        await eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent
                        {
                            ObjectId = file.Id,
                            ObjectMetadata = objectMetadata,
                            ScanMetadata = scanMetadata,
                            StorageMetadata = sourceStorageMetadata,
                            AccountMetadata = sourceAccountMetadata,
                            StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
                            MessagePriority = scan.Priority,
                            TenantId = _eventBusTenantProvider.TenantId,
                            ActionDetails = new RemediationActionDetails
                            {
                                ActionType = RemediationActionType.DiscoveryObjectDeleted,
                                ActionMetadata = JsonParser<FileDeleteMetadata>.Serialize(new FileDeleteMetadata(false)) ?? throw new FailedToCreateMessagesException(),
                                ActionId = remediationDataContext.ObjectRemediationAction.Id
                            },
                            RemediationType = (int)remediationDataContext.Remediation.Type,
                        }, cancellationToken);
                        break;
                    }
                    case RemediationHandlingType.Copy or RemediationHandlingType.Move:
                    {
                        // A configuration that deserializes to null aborts through the same
                        // failure path as a serialization error.
                        var fileRemediationConfig = JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediationDataContext.Remediation.Configuration)
                                                    ?? throw new FailedToCreateMessagesException();
                        // The destination storage comes from the remediation configuration. Its
                        // account is loaded separately, and a missing account surfaces as a typed
                        // missing-prerequisite error.
                        var destinationStorageId = fileRemediationConfig.DestinationStorageInformation.Id;
                        var destinationStorage = await RemediationHandlerHelpers.GetStorageById(storageCachedProvider, destinationStorageId, "discovered", cancellationToken);
                        var destinationAccount = await GetAccountDtoById(destinationStorage.AccountId, cancellationToken);
                        // The folder-structure name is looked up from the source storage using the
                        // source account.
                        var objectInformationResponse = await objectInformationRetriever.Retrieve(storage, accountDto, file, cancellationToken);
                        // KeepFolderStructure selects the name carrying the folder structure;
                        // otherwise the bare file name is used.
                        var objectName = fileRemediationConfig.KeepFolderStructure
                            ? objectInformationResponse.ObjectNameWithFolderStructure
                            : file.Name;
                        // The clone carries the destination name, so the object metadata describes
                        // the file as it will be named at the destination while the source record
                        // stays unchanged.
                        var clonedFileBase = file.CloneToFileBase(objectName);
                        var (destinationStorageMetadata, destinationAccountMetadata, objectMetadata, scanMetadata, sourceStorageMetadata, sourceAccountMetadata) =
                            JsonMetadataHelper.BuildMetadataFields(destinationStorage, destinationAccount, clonedFileBase, scan, storage, accountDto);
                        // The pre-process event is published before the start event because its
                        // response feeds into the action metadata built next.
                        var preProcessResponse = await RemediationHandlerHelpers.PublishPreProcessEvent(
                            file, storage, remediationDataContext, scan,
                            scanMetadata, sourceStorageMetadata, sourceAccountMetadata,
                            eventBusService, _eventBusTenantProvider, RemediationType.CopyMoveOnly, cancellationToken);

                        var fileRemediationMetadata = CreateRemediationMetadata(file, storage, 
                            objectInformationResponse, objectName, destinationStorageMetadata, destinationAccountMetadata, sourceStorageMetadata, 
                            sourceAccountMetadata, preProcessResponse, fileRemediationConfig);
                        
                        // Unlike the delete and sanitized-copy branches, this event uses the
                        // destination storage and account metadata and the destination storage's
                        // protocol type.
                        await eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent
                        {
                            ObjectId = file.Id,
                            ObjectMetadata = objectMetadata,
                            ScanMetadata = scanMetadata,
                            StorageMetadata = destinationStorageMetadata,
                            AccountMetadata = destinationAccountMetadata,
                            StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(destinationStorage.StorageType.ProtocolType),
                            MessagePriority = scan.Priority,
                            TenantId = _eventBusTenantProvider.TenantId,
                            ActionDetails = new RemediationActionDetails
                            {
                                ActionType = remediationDataContext.Remediation.HandlingType switch
                                {
                                    RemediationHandlingType.Move => RemediationActionType.DiscoveryObjectMoved,
                                    RemediationHandlingType.Copy => RemediationActionType.DiscoveryObjectCopied,
                                    _ => throw new ArgumentOutOfRangeException(typeof(RemediationHandlingType).ToString(),
                                        remediationDataContext.Remediation.HandlingType,
                                        "Remediation handling type is out of range.")
                                },
                                ActionMetadata = fileRemediationMetadata,
                                ActionId = remediationDataContext.ObjectRemediationAction.Id
                            },
                            RemediationType = (int)remediationDataContext.Remediation.Type,
                        }, cancellationToken);
                        break;
                    }
                    case RemediationHandlingType.CreateSanitizedCopy:
                    {
                        // No clone or destination lookup happens here: metadata is built from the
                        // source only.
                        var (objectMetadata, scanMetadata, sourceStorageMetadata, sourceAccountMetadata) =
                            JsonMetadataHelper.BuildMetadataFields(file, scan, storage, accountDto);
                        // The pre-process event here is tagged as CopyMoveOnly, since the context
                        // belongs to this discovery handler.
                        var preProcessResponse = await RemediationHandlerHelpers.PublishPreProcessEvent(
                            file, storage, remediationDataContext, scan,
                            scanMetadata, sourceStorageMetadata, sourceAccountMetadata,
                            eventBusService, _eventBusTenantProvider, RemediationType.CopyMoveOnly, cancellationToken);

                        // The tag metadata from the pre-process result travels inside
                        // FileKeepMetadata as the action metadata.
                        await eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent
                        {
                            ObjectId = file.Id,
                            ObjectMetadata = objectMetadata,
                            ScanMetadata = scanMetadata,
                            StorageMetadata = sourceStorageMetadata,
                            AccountMetadata = sourceAccountMetadata,
                            StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
                            MessagePriority = scan.Priority,
                            TenantId = _eventBusTenantProvider.TenantId,
                            ActionDetails = new RemediationActionDetails
                            {
                                ActionType = RemediationActionType.DiscoveryObjectIsaBackup,
                                ActionMetadata = JsonParser<FileKeepMetadata>.Serialize(new FileKeepMetadata(false, preProcessResponse.PreProcessResult.TagMetadata)) ?? throw new FailedToCreateMessagesException(),
                                ActionId = remediationDataContext.ObjectRemediationAction.Id
                            },
                            RemediationType = (int)remediationDataContext.Remediation.Type,
                        }, cancellationToken);
                        break;
                    }
                    // Keep and any other handling type reach this branch inside the try, so the
                    // action is still recorded as Failed.
                    default:
                        throw new ArgumentOutOfRangeException(typeof(RemediationHandlingType).ToString(),
                            remediationDataContext.Remediation.HandlingType, "Remediation handling type is out of range.");
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation is let through untouched; any other error marks the action Failed
                // (whatever the token), is audit-logged, and the loop stops, leaving later contexts
                // untriggered. An audit entry that cannot be written does not replace the error.
                await HandleRemediationFailure(file, storage, scan, remediationDataContext, ex, ObjectActionState.Failed,
                    objectRemediationLogService, AuditLogLevel.Error, cancellationToken);
                // Wraps the original error as the inner exception and rethrows it, which ends the
                // loop for all later contexts.
                throw new RemediationHandlerException($"{nameof(DiscoveredFileRemediationHandler)} error", ex);
            }
        }
    }

    /// <summary>
    /// Marks one context as cannot-be-applied through the shared helper, writing via the
    /// remediation status provider.
    /// </summary>
    private async Task UpdateRemediationActions(DiscoveryRemediationDataContext remediationDataContext, CancellationToken cancellationToken = default)
    {
        await RemediationHandlerHelpers.UpdateRemediationActionCannotBeApplied(remediationDataContext, RemediationStatusCachedProvider, cancellationToken);
    }

    /// <summary>
    /// Checks cancellation first. It runs inside the trigger's try, so a missing account also marks
    /// the action Failed.
    /// </summary>
    private async Task<AccountDto> GetAccountDtoById(string accountId, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A null lookup becomes a MissingDbRecordException tagged with
        // MissingPrerequisite.Account, so callers can tell which prerequisite was missing.
        return await accountDtoCachedProvider.GetById(accountId, cancellationToken)
               ?? throw new MissingDbRecordException(
                   $"Failed to process discovered move or copy because db record is missing: Account with ID {accountId}",
                   MissingPrerequisite.Account);
    }
}
