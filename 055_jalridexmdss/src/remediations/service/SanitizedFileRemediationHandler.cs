/*
 * Handles sanitization and retention-cleanup remediations in two phases.
 * ConfigurePendingRemediation builds one data context per applicable remediation and stores them
 * in an instance field. The base class's flow then calls TriggerRemediation, which reads that
 * field. For each context it looks up the scan instance, builds metadata, runs the pre-process RPC
 * and publishes a remediation-action start event carrying the serialized sanitization metadata. A
 * failure in one context is recorded and the loop moves on; the failures are thrown together once
 * every context has been tried.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.events;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;

namespace jalridex.mdss.remediations.service;

/// <summary>
/// Handler for the sanitization (Deep CDR) remediations: for each configured context it asks the
/// protocol worker to fetch the sanitized object from the scan instance that scanned the file and
/// keep, move, copy or delete it according to the remediation's handling type.
/// </summary>
internal sealed class SanitizedFileRemediationHandler(
    IEventBusService eventBusService,
    IEventBusTenantProvider eventBusTenantProvider,
    IObjectInformationRetriever objectInformationRetriever,
    IInitRemediationDataHelper initRemediationDataHelper,
    IRemediationStatusCachedProvider remediationStatusCachedProvider,
    ITraceService traceService)
    : RemediationHandler(remediationStatusCachedProvider, traceService), ISanitizedRemediationHandler
{
    /// <summary>
    /// Starts empty, so a trigger that runs before any configuration publishes nothing. Each
    /// configuration call replaces the contents entirely.
    /// </summary>
    private IEnumerable<RemediationDataContext> _remediationDataContexts = [];

    public string HandlerIdentifier => nameof(SanitizedFileRemediationHandler);

    /// <summary>
    /// A remediation only counts when it is enabled; disabled Sanitize or cleanup entries do not
    /// make the handler applicable.
    /// </summary>
    public bool IsApplicable(WorkflowDto workflowDto) =>
        workflowDto.Remediations.Any(r => r is { IsEnabled: true, Type: RemediationType.Sanitize or RemediationType.CleanUpRetentionPeriodExpiredObjects });

    /// <summary>
    /// Lists the same two types that IsApplicable checks, so the two must be changed together.
    /// </summary>
    public IReadOnlyList<RemediationType> HandledRemediationTypes { get; } =
        [RemediationType.Sanitize, RemediationType.CleanUpRetentionPeriodExpiredObjects];

    public async Task<bool> ConfigurePendingRemediation(FileDto fileDto, AccountDto accountDto, NewStorage storageDto,
        WorkflowDto workflowDto, ScanDto scanDto, string? scanInstanceId = null, CancellationToken cancellationToken = default)
    {
        using var tracer = TraceService.StartActiveSpan("ConfigureSanitizedPendingRemediation");
        // ToList materializes the contexts once, so the trigger loop never re-runs the
        // initialization helper.
        _remediationDataContexts = (await initRemediationDataHelper.InitializeSanitizationRemediations(fileDto, workflowDto,
            scanInstanceId, cancellationToken)).ToList();
        // False means there is nothing to trigger for this file.
        return _remediationDataContexts.Any();
    }

    /// <summary>
    /// Relies on _remediationDataContexts having been filled by ConfigurePendingRemediation on this
    /// instance.
    /// </summary>
    protected override async Task TriggerRemediation(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        CancellationToken cancellationToken)
    {
        using var tracer = TraceService.StartActiveSpan("SanitizedTriggerRemediation");
        var exceptions = new List<Exception>();
        // The contexts are processed one after another, and each one publishes its own start
        // event.
        foreach (var remediationDataContext in _remediationDataContexts)
        {
            try
            {
                await PublishSanitizationStart(file, accountDto, storage, scan, remediationDataContext, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // Cancellation is excluded by the filter above, so it ends the loop at once and no
                // state is written. Every other failure is marked Failed for that context before
                // the next one starts.
                await HandleRemediationException(file, remediationDataContext, ex, ObjectActionState.Failed, cancellationToken);
                exceptions.Add(ex);
            }
        }

        if (exceptions.Count > 0)
        {
            // For example, with three contexts of which one fails, the other two still publish,
            // and the message reads "1 remediation action(s) failed" with the cause inside the
            // AggregateException.
            throw new RemediationHandlerException(
                $"{HandlerIdentifier} error: {exceptions.Count} remediation action(s) failed", new AggregateException(exceptions));
        }
    }

    private async Task PublishSanitizationStart(FileDto file, AccountDto accountDto, NewStorage storage, ScanDto scan,
        RemediationDataContext remediationDataContext, CancellationToken cancellationToken)
    {
        // The scan instance is fetched by the id stored in the context. Its URL, API key and type
        // tell the worker where to download the sanitized object from. A null instance raises
        // MissingDbRecordException, which the trigger loop records as a failure.
        var scanInstance = (await eventBusService.PublishRpc<GetSingleScanInstanceRpcEvent, GetSingleScanInstanceResponse>(
                               new GetSingleScanInstanceRpcEvent
                               {
                                   SingleScanInstanceFilter = new SingleScanInstanceFilter { ScanInstanceId = remediationDataContext.ScanInstanceId },
                                   TenantId = eventBusTenantProvider.TenantId
                               }, cancellationToken)).ScanInstance
                           ?? throw new MissingDbRecordException(
                               $"Scan instance {remediationDataContext.ScanInstanceId} not found", MissingPrerequisite.ScanInstance);

        // The file is cast to FileBaseDto to select that overload of the metadata builder. The
        // four strings it returns are reused in both the metadata and the start event.
        var (objectMetadata, scanMetadata, sourceStorageMetadata, sourceAccountMetadata)
            = JsonMetadataHelper.BuildMetadataFields((FileBaseDto)file, scan, storage, accountDto);
        var objectInformation = await objectInformationRetriever.Retrieve(storage, accountDto, file, cancellationToken);
        // The pre-process request is sent as Sanitized whatever the handling type is, so a Delete
        // handling type is reported here as KeepSanitized.
        var preProcessResponse = await RemediationHandlerHelpers.PublishPreProcessEvent(file, storage, remediationDataContext,
            scan, scanMetadata, sourceStorageMetadata, sourceAccountMetadata, eventBusService, eventBusTenantProvider,
            RemediationType.Sanitized, cancellationToken);
        // The destination config is parsed only for Move and Copy. For every other handling type
        // it stays null, and all three destination fields below are left null.
        var moveCopyConfig = remediationDataContext.Remediation.HandlingType is RemediationHandlingType.Move or RemediationHandlingType.Copy
            ? JsonParser<MoveCopyRemediationConfigDto>.Deserialize(remediationDataContext.Remediation.Configuration)
            : null;

        // Setting ScanDataId throws ScanResultsMissingException when the file has no scan result.
        // This happens after the RPCs above have run but before any start event is published.
        var metadata = new ObjectSanitizationMetadata
        {
            ScanInstanceMessage = new ScanInstanceMessage
            {
                Url = scanInstance.Url,
                ApiKey = scanInstance.ApiKey,
                ScanInstanceType = EnumParser.Convert<ScanInstanceType, ScanInstanceTypeDto>(scanInstance.ScanInstanceType)
            },
            ScanDataId = file.ScanResult?.DataId ?? throw new ScanResultsMissingException(),
            SanitizedObjectMetadata = objectMetadata,
            ShouldMoveSanitizedObject = remediationDataContext.Remediation.HandlingType == RemediationHandlingType.Move,
            ObjectNameWithFolderStructure = objectInformation.ObjectNameWithFolderStructure,
            TagMetadata = preProcessResponse.PreProcessResult?.TagMetadata,
            PreProcessResult = preProcessResponse.PreProcessResult,
            SourceStorageMetadata = sourceStorageMetadata,
            SourceAccountMetadata = sourceAccountMetadata,
            DestinationStorageMetadata = moveCopyConfig is null ? null : JsonParser<NewStorage>.Serialize(moveCopyConfig.DestinationStorageInformation),
            DestinationAccountMetadata = moveCopyConfig is null ? null : JsonParser<AccountDto>.Serialize(moveCopyConfig.DestinationAccountInformation),
            DestinationUserId = moveCopyConfig?.UserId
        };

        // Unlike the pre-process mapping, Delete gets its own DeleteSanitized action here. If
        // serialization returns null, FailedToCreateMessagesException is thrown. The remediation
        // type travels as its integer value.
        await eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent
        {
            ObjectId = file.Id,
            ObjectMetadata = objectMetadata,
            ScanMetadata = scanMetadata,
            StorageMetadata = sourceStorageMetadata,
            AccountMetadata = sourceAccountMetadata,
            StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
            MessagePriority = scan.Priority,
            ScanInstanceId = remediationDataContext.ScanInstanceId,
            TenantId = eventBusTenantProvider.TenantId,
            ActionDetails = new RemediationActionDetails
            {
                ActionType = remediationDataContext.Remediation.HandlingType switch
                {
                    RemediationHandlingType.Move => RemediationActionType.MoveSanitized,
                    RemediationHandlingType.Copy => RemediationActionType.CopySanitized,
                    RemediationHandlingType.Delete => RemediationActionType.DeleteSanitized,
                    _ => RemediationActionType.KeepSanitized
                },
                ActionMetadata = JsonParser<ObjectSanitizationMetadata>.Serialize(metadata) ?? throw new FailedToCreateMessagesException(),
                ActionId = remediationDataContext.ObjectRemediationAction.Id
            },
            RemediationType = (int)remediationDataContext.Remediation.Type
        }, cancellationToken);
    }
}
