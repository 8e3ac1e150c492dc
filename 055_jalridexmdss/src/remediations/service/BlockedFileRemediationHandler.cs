using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using jalridex.mdss.remediations;
using Serilog;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Handler for <see cref="RemediationType.Blocked"/> remediation actions.
/// Owns the blocked-specific handling-type switch (Move/Copy/CreateSanitizedCopy) and the
/// blocked strategy guard applied when pending remediations are configured.
/// </summary>
internal sealed class BlockedFileRemediationHandler(
    IEventBusService eventBusService,
    IEventBusTenantProvider eventBusTenantProvider,
    IWriteThroughCachedProvider<FileDto> fileCachedProvider,
    IObjectInformationRetriever objectInformationRetriever,
    IObjectRemediationLogService objectRemediationLogService,
    IReadCachedProvider<NewStorage> storageCachedProvider,
    IReadCachedProvider<AccountDto> accountDtoCachedProvider,
    IInitRemediationDataHelper initRemediationDataHelper,
    IRemediationStatusCachedProvider remediationStatusCachedProvider,
    ITraceService traceService)
    : AllowedBlockedFileRemediationHandlerBase(
        eventBusService,
        eventBusTenantProvider,
        fileCachedProvider,
        objectInformationRetriever,
        objectRemediationLogService,
        storageCachedProvider,
        accountDtoCachedProvider,
        initRemediationDataHelper,
        remediationStatusCachedProvider,
        traceService), IBlockedFileRemediationHandler
{
    /// <inheritdoc />
    protected override RemediationType RemediationType => RemediationType.Blocked;

    /// <inheritdoc />
    protected override string HandlerName => nameof(BlockedFileRemediationHandler);

    /// <inheritdoc />
    protected override string TriggerRemediationSpanName => "BlockedTriggerRemediation";

    /// <inheritdoc />
    protected override string ConfigurePendingRemediationSpanName => "ConfigureBlockedPendingRemediation";

    /// <inheritdoc />
    protected override string RemediationTypeString => "blocked";

    /// <inheritdoc />
    protected override RemediationActionType GetMoveCopyActionType(RemediationHandlingType handlingType)
    {
        // Maps the handling type to the failure action type recorded when a blocked move, copy or
        // sanitized-copy backup fails, and Keep to the blocked keep; any other handling type is
        // rejected here rather than mapped.
        return handlingType switch
        {
            RemediationHandlingType.Copy => RemediationActionType.BlockedObjectCopyFailed,
            RemediationHandlingType.Move => RemediationActionType.BlockedObjectMoveFailed,
            RemediationHandlingType.CreateSanitizedCopy => RemediationActionType.BlockedObjectIsaBackupFailed,
            RemediationHandlingType.Keep => RemediationActionType.KeepBlocked,
            _ => throw new ArgumentOutOfRangeException(nameof(handlingType), handlingType,
                "Invalid handling type for blocked file remediation"),
        };
    }

    /// <inheritdoc />
    public override async Task<bool> ConfigurePendingRemediation(FileDto fileDto,
        AccountDto accountDto,
        NewStorage storageDto,
        WorkflowDto workflowDto,
        ScanDto scanDto,
        string? scanInstanceId = null,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        using var tracer = TraceService.StartActiveSpan(ConfigurePendingRemediationSpanName);
        var objectLogInfo = fileDto.GetLogInfo();
        var storageLogInfo = storageDto.GetLogInfo();
        var scanLogInfo = scanDto.GetLogInfo();

        RemediationDataContexts = await InitRemediationDataHelper.InitializeBlockedRemediations(fileDto, workflowDto, scanInstanceId, cancellationToken);
        var isRemediationScheduled = false;
        var cachedActions = await RemediationStatusCachedProvider.GetAllActions(fileDto.Id, cancellationToken);
        foreach (var remediationDataContext in RemediationDataContexts)
        {
            if (await RemediationHandlerHelpers.IsDestinationStorageDisabled(remediationDataContext, StorageCachedProvider, RemediationTypeString, cancellationToken))
            {
                await UpdateRemediationActions(remediationDataContext, cancellationToken);
                continue;
            }

            // These checks depend only on the cached actions, the file, the workflow and the scan,
            // so every context in the loop gets the same answer; they are evaluated per context
            // only to sit beside the destination check.
            var isObjectMovedOrDeleted = ObjectIsMovedOrDeleted(cachedActions);
            var isObjectBlocked = fileDto.IsBlocked(workflowDto);
            var hasSkippedSanitization = ObjectHasSkippedSanitizationInRealTimeScan(cachedActions, scanDto.ScanType);

            // Scheduling needs all three: the file is neither moved nor deleted, the blocked
            // strategy marks it blocked, and a real-time scan did not skip sanitization. Otherwise
            // the context is marked as not applicable.
            if (isObjectMovedOrDeleted == false && isObjectBlocked && !hasSkippedSanitization)
            {
                isRemediationScheduled = true;
            }
            else
            {
                await UpdateRemediationActions(remediationDataContext, cancellationToken);
                // The message names only the moved-or-deleted and blocked-strategy causes, but
                // this branch is also reached when sanitization was skipped in a real-time scan.
                Log.Information($"Skipped blocked file remediation for {objectLogInfo.Template} from storage {storageLogInfo.Template} " +
                                $"and scan {scanLogInfo.Template} because the file is moved or deleted. The file could also not be blocked based on blocked strategy.",
                    objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
            }
        }

        // With no remediation contexts the loop never runs and the result is false, so nothing is
        // scheduled.
        return isRemediationScheduled;
    }
}

/// <summary>
/// Represents an exception for blocked object move operations.
/// </summary>
/// <remarks>
/// This exception is thrown when an error occurs during the move operation of a blocked object.
/// </remarks>
/// <seealso cref="System.Exception"/>
/// <example>
/// <code>
/// throw new BlockedObjectMoveHandlerException("Failed to move the blocked object.");
/// </code>
/// </example>
public sealed class BlockedObjectMoveHandlerException(string message) : Exception(message);
