using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.optel;
using jalridex.optel;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Handles remediation actions for a scan file.
/// </summary>
internal sealed class ScanFileVersionsRemediationHandler(
    IWriteThroughCachedProvider<FileDto> fileCachedProvider,
    IInitRemediationDataHelper initRemediationDataHelper,
    IObjectRemediationLogService objectRemediationLogService,
    IEventBusService eventBusService,
    IRemediationStatusCachedProvider remediationStatusCachedProvider,
    ITraceService traceService,
    IEventBusTenantProvider eventBusTenantProvider)
    : RemediationHandler(remediationStatusCachedProvider, traceService), IScanFileVersionsRemediationHandler
{
    private readonly IInitRemediationDataHelper _initRemediationDataHelper = initRemediationDataHelper;
    private readonly IObjectRemediationLogService _objectRemediationLogService = objectRemediationLogService;
    private readonly IEventBusService _eventBusService = eventBusService;
    private readonly IEventBusTenantProvider _eventBusTenantProvider = eventBusTenantProvider;
    /// <summary>
    /// This is set by ConfigurePendingRemediation and read by TriggerRemediation, so configuration
    /// must run first on this instance. It holds only the contexts of the last configured file.
    /// Before any configuration it is empty, and no event is published.
    /// </summary>
    private IEnumerable<RemediationDataContext> _remediationDataContexts = [];

    /// <summary>
    /// Unique identifier for the handler.
    /// </summary>
    public string HandlerIdentifier => nameof(ScanFileVersionsRemediationHandler);

    /// <summary>
    /// Determines if the specific remediation handler is applicable.
    /// </summary>
    /// <param name="workflowDto">The workflow configuration containing remediation settings.</param>
    /// <returns>True if this handler should process the given remediation configuration; otherwise, false.</returns>
    public bool IsApplicable(WorkflowDto workflowDto) => workflowDto.Remediations.Any(r => r is { Type: RemediationType.ScanFileVersions, IsEnabled: true });

    /// <summary>
    /// List of remediation types that this handler can process.
    /// </summary>
    public IReadOnlyList<RemediationType> HandledRemediationTypes { get; } = [RemediationType.ScanFileVersions];

    /// <summary>
    /// Prepares the handler for remediation by validating whether the remediation is applicable.      
    /// </summary>
    /// <param name="fileDto">The file to remediate</param>
    /// <param name="accountDto">The account whose scan requested the remediation.</param>
    /// <param name="storageDto">The storage where the file is located.</param>
    /// <param name="workflowDto">The workflow configuration specifying the remediation transformations.</param>
    /// <param name="scanDto">The scan that triggered the remediation.</param>
    /// <param name="scanInstanceId">Optional identifier of the scan instance.</param>
    /// <param name="cancellationToken">Token used to cancel the operation if needed.</param>
    /// <returns>True if the remediation is applicable, otherwise false.</returns>
    public async Task<bool> ConfigurePendingRemediation(FileDto fileDto, AccountDto accountDto, NewStorage storageDto, WorkflowDto workflowDto, ScanDto scanDto, string? scanInstanceId = null, CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before the span is opened or any context is loaded.
        cancellationToken.ThrowIfCancellationRequested();

        using var tracer = TraceService.StartActiveSpan("ConfigureScanFileVersionsPendingRemediation");

#pragma warning disable CS8604 // Possible null reference argument.
        // This replaces any contexts left from an earlier call.
        _remediationDataContexts = await _initRemediationDataHelper.InitializeScanFileVersionsRemediation(fileDto, workflowDto, scanInstanceId, cancellationToken);
#pragma warning restore CS8604 // Possible null reference argument.

        var isRemediationApplicable = true;
        // The filter tests the storage, not the context, so the outcome is all or nothing. On
        // non-SEFS storage every context is marked as not applicable and false is returned. On
        // SEFS storage nothing is marked. With no contexts the result is true.
        foreach (var remediationDataContext in _remediationDataContexts.Where(remediationDataContext => storageDto.StorageType.ProtocolType != StorageProtocolType.SefsProtocol))
        {
            await RemediationHandlerHelpers.UpdateRemediationActionCannotBeApplied(remediationDataContext, RemediationStatusCachedProvider, cancellationToken);
            isRemediationApplicable = false;
        }

        return isRemediationApplicable;
    }

    /// <summary>
    /// Executes the remediation process for a scan file.
    /// </summary>
    /// <param name="file">The file to be remediated</param>
    /// <param name="accountDto">The account whose scan requested the remediation.</param>
    /// <param name="storage">The storage where the file is located.</param>
    /// <param name="scan">The scan that triggered the remediation.</param>
    /// <param name="cancellationToken">Token used to cancel the operation if needed.</param>
    /// <exception cref="RemediationHandlerException">If any exception are ocured.</exception>
    protected override async Task TriggerRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan, CancellationToken cancellationToken)
    {
        using var tracer = TraceService.StartActiveSpan("ScanFileVersionsTriggerRemediation");

#pragma warning disable CS8629 // Nullable value type may be null.
        // Contexts still in ComputeTransformedFile are skipped and get no start event.
        foreach (var remediationDataContext in _remediationDataContexts.Where(r => r.ObjectRemediationAction.ObjectActionState != ObjectActionState.ComputeTransformedFile))
        {
            cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var scanMetadata = JsonParser<ScanDto>.Serialize(scan);
                var storageMetadata = JsonParser<NewStorage>.Serialize(storage);
                var fileMetadata = JsonParser<FileBaseDto>.Serialize(file);
                var accountMetadata = JsonParser<AccountDto>.Serialize(accountDto);
                // An empty serialization throws, and the catch below logs it and marks the action
                // ActionFailed.
                if (string.IsNullOrWhiteSpace(fileMetadata) ||
                    string.IsNullOrWhiteSpace(scanMetadata) ||
                    string.IsNullOrWhiteSpace(storageMetadata) ||
                    string.IsNullOrWhiteSpace(accountMetadata))
                {
                    throw new FailedToCreateMessagesException();
                }
                
                // One start event is published per context. ActionId ties the event back to this
                // context's remediation action.
                await _eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent
                {
                    ObjectId = file.Id,
                    ObjectMetadata = fileMetadata,
                    ScanMetadata = scanMetadata,
                    StorageMetadata = storageMetadata,
                    AccountMetadata = accountMetadata,
                    StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
                    MessagePriority = scan.Priority,
                    ScanInstanceId = remediationDataContext.ScanInstanceId,
                    TenantId = _eventBusTenantProvider.TenantId,
                    ActionDetails = new RemediationActionDetails
                    {
                        ActionType = RemediationActionType.ScanFileVersions,
                        ActionMetadata = string.Empty,
                        ActionId = remediationDataContext.ObjectRemediationAction.Id
                    },
                    RemediationType = (int)remediationDataContext.Remediation.Type
                }, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Any failure other than cancellation marks the action ActionFailed (whatever the
                // token), then is audit-logged at Error level; an audit entry that cannot be
                // written does not replace the error.
                await HandleRemediationFailure(file, storage, scan, remediationDataContext, ex, ObjectActionState.ActionFailed,
                    _objectRemediationLogService, AuditLogLevel.Error, cancellationToken);
                // The rethrow ends the loop, so the remaining contexts publish no event.
                // Cancellation is not caught and leaves the action state unchanged.
                throw new RemediationHandlerException($"{nameof(ScanFileVersionsRemediationHandler)} error", ex);
            }
        }
#pragma warning restore CS8629 // Nullable value type may be null.
    }
}
