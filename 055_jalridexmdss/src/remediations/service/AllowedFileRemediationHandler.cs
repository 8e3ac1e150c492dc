/*
 * Specializes the shared base for allowed files: it fixes the remediation type and names, and maps
 * move, copy and keep to their allowed action types. Its configure step fills the base's context
 * list, marks contexts that cannot apply, and reports whether anything remains scheduled for the
 * later trigger.
 */
using jalridex.mdss.caching;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;

namespace jalridex.mdss.remediations.service;

internal sealed class AllowedFileRemediationHandler : AllowedBlockedFileRemediationHandlerBase, IAllowedFileRemediationHandler
{

    public AllowedFileRemediationHandler(
        IEventBusService eventBusService, IEventBusTenantProvider eventBusTenantProvider,
        IWriteThroughCachedProvider<FileDto> fileCachedProvider,
        IObjectInformationRetriever objectInformationRetriever, IObjectRemediationLogService objectRemediationLogService,
        IReadCachedProvider<NewStorage> storageCachedProvider, IReadCachedProvider<AccountDto> accountDtoCachedProvider,
        IInitRemediationDataHelper initRemediationDataHelper,
        IRemediationStatusCachedProvider remediationStatusCachedProvider, ITraceService traceService) : base(eventBusService, eventBusTenantProvider, fileCachedProvider, objectInformationRetriever, objectRemediationLogService, storageCachedProvider, accountDtoCachedProvider, initRemediationDataHelper, remediationStatusCachedProvider, traceService)
    { }

    #region Members
    protected override RemediationType RemediationType => RemediationType.AllowedFileRemediation;
    protected override string HandlerName => "AllowedFileRemediationHandler";
    protected override string TriggerRemediationSpanName => "AllowedTriggerRemediation";
    protected override string ConfigurePendingRemediationSpanName => "ConfigureAllowedPendingRemediation";
    protected override string RemediationTypeString => "allowed";

    /// <summary>
    /// Delete is absent here because the base never asks for it. Any other value, including Delete,
    /// throws.
    /// </summary>
    protected override RemediationActionType GetMoveCopyActionType(RemediationHandlingType handlingType) =>
        handlingType switch
        {
            RemediationHandlingType.Move => RemediationActionType.AllowedMove,
            RemediationHandlingType.Copy => RemediationActionType.AllowedCopy,
            RemediationHandlingType.Keep => RemediationActionType.AllowedKeep,
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType,
                     "Invalid handling type for allowed file remediation")
        };
    #endregion

    #region Public API
    /// <summary>
    /// Returns false if any context was marked cannot-be-applied, either for a disabled destination
    /// storage or a failed validation; true only when there are contexts and every one passed.
    /// </summary>
    public override async Task<bool> ConfigurePendingRemediation(FileDto fileDto, AccountDto accountDto, NewStorage storageDto,
        WorkflowDto workflowDto, ScanDto scanDto,
        string? scanInstanceId = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = TraceService.StartActiveSpan(ConfigurePendingRemediationSpanName);

        // Replaces the base's context list outright, and TriggerRemediation later iterates exactly
        // this list.
        RemediationDataContexts = await InitRemediationDataHelper.InitializeAllowedRemediations(fileDto, workflowDto, scanInstanceId, cancellationToken);

        // With no remediation contexts (a not-scanned file gets none) nothing is scheduled, so the
        // file is not claimed, as in the blocked handler.
        var isRemediationScheduled = RemediationDataContexts.Any();
        // A single snapshot for all contexts, so every context is checked against the same action
        // states.
        var cachedActions = await RemediationStatusCachedProvider.GetAllActions(fileDto.Id, cancellationToken);

        foreach (var remediationDataContext in RemediationDataContexts)
        {
            // A context with a disabled destination storage is marked and skips the file-level
            // check, but it still forces the result to false.
            if (await RemediationHandlerHelpers.IsDestinationStorageDisabled(remediationDataContext, StorageCachedProvider, RemediationTypeString, cancellationToken))
            {
                await UpdateRemediationActions(remediationDataContext, cancellationToken);
                isRemediationScheduled = false;
                continue;
            }

            // A true result means a blocking condition exists. Because the check depends only on
            // the file, the workflow and the snapshot, either every context with an enabled
            // destination gets marked or none does.
            if (!ValidatePendingRemediation(cachedActions, fileDto, workflowDto, scanDto.ScanType))
                continue;

            await UpdateRemediationActions(remediationDataContext, cancellationToken);
            isRemediationScheduled = false;
        }

        return isRemediationScheduled;
    }
    #endregion

    #region Private API

    private static bool ValidatePendingRemediation(
        IReadOnlyList<ObjectRemediationActionDto> cachedActions,
        FileDto file, WorkflowDto workflow, ScanType scanType)
    {
        // True if any one holds: cached actions show the object moved or deleted, the file is
        // blocked under the workflow, or sanitization was skipped during a real-time scan.
        return ObjectIsMovedOrDeleted(cachedActions)
               || file.IsBlocked(workflow)
               || ObjectHasSkippedSanitizationInRealTimeScan(cachedActions, scanType);
    }
    #endregion
}
