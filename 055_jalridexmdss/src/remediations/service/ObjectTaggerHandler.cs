/*
 * Turns a scanned file's tagging remediations into event-bus messages in two steps that share one
 * field. ConfigurePendingRemediation asks the init helper for the tagging data contexts, stores
 * them in _remediationDataContexts, and, unless the storage protocol is Auto or None, marks each
 * context's action as cannot-be-applied through the status cache. TriggerRemediation later walks
 * the same stored contexts and publishes one RemediationActionStartEvent per context, carrying
 * serialized file, scan, storage, account and tagging metadata. Configure must therefore run
 * before trigger on the same instance, and each configure call replaces the contexts left by the
 * previous one. A failure while building or publishing an event marks that action Failed and is
 * rethrown wrapped.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using jalridex.mdss.optel;
using Serilog;
using ObjectActionState = jalridex.mdss.core.infrastructure.ObjectActionState;

namespace jalridex.mdss.remediations.service
{
    internal sealed class ObjectTaggerHandler : RemediationHandler, IObjectTaggerHandler, IFileRemediationHandler
    {
        private readonly IEventBusService _eventBusService;
        private readonly IObjectRemediationLogService _objectRemediationLogService;
        private readonly IInitRemediationDataHelper _initRemediationDataHelper;
        private readonly IEventBusTenantProvider _eventBusTenantProvider;
        /// <summary>
        /// Holds the contexts of the most recent configure call only. It starts empty, so a trigger
        /// without a prior configure publishes nothing.
        /// </summary>
        private IEnumerable<RemediationDataContext> _remediationDataContexts;

        public ObjectTaggerHandler(IEventBusService eventBusService,
            IObjectRemediationLogService objectRemediationLogService,
            IWriteThroughCachedProvider<FileDto> fileCachedProvider,
            IInitRemediationDataHelper initRemediationDataHelper,
            IRemediationStatusCachedProvider remediationStatusCachedProvider,
            ITraceService traceService,
            IEventBusTenantProvider eventBusTenantProvider) : base(remediationStatusCachedProvider, traceService)
        {
            _eventBusService = eventBusService;
            _objectRemediationLogService = objectRemediationLogService;
            _initRemediationDataHelper = initRemediationDataHelper;
            _eventBusTenantProvider = eventBusTenantProvider;
            _remediationDataContexts = [];
            // Tag is the only type listed, matching the filter in IsApplicable.
            HandledRemediationTypes = [RemediationType.Tag];
        }

        public string HandlerIdentifier => nameof(ObjectTaggerHandler);

        public bool IsApplicable(WorkflowDto workflowDto)
        {
            // Null entries and disabled Tag remediations are skipped, so a workflow whose only Tag
            // remediation is disabled yields false.
            return workflowDto.Remediations.Any(r => r != null && r.Type == RemediationType.Tag && r.IsEnabled);
        }

        public IReadOnlyList<RemediationType> HandledRemediationTypes { get; }

        public async Task<bool> ConfigurePendingRemediation(FileDto fileDto, AccountDto accountDto,
            NewStorage storageDto, WorkflowDto workflowDto, ScanDto scanDto, string? scanInstanceId = null,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var tracer = TraceService.StartActiveSpan($"ConfigureTaggingPendingRemediation");

            // The field is overwritten here before any filtering, so it keeps every returned
            // context even when none of them pass the storage check below.
            _remediationDataContexts = await _initRemediationDataHelper.InitializeTaggingRemediation(fileDto, workflowDto, scanInstanceId, cancellationToken);
            // The predicate ignores the context and tests only the storage, so either every
            // context passes or none does. Where is lazy and is evaluated by the foreach.
            var validDataContexts = _remediationDataContexts.Where(remediationDataContext =>
                storageDto.StorageType.ProtocolType is not (StorageProtocolType.Auto or StorageProtocolType.None));
            // Starts true, so the method returns false (nothing claimed) when no context was
            // processed: the helper returned none, or the storage protocol is Auto or None. It
            // returns true, as the other handlers do, once at least one context was updated.
            var failedDataContexts = true;
            foreach (var dataContext in validDataContexts)
            {
                // Contexts are updated one at a time. An exception stops the loop and propagates,
                // leaving the earlier contexts already updated.
                await UpdateRemediationActions(dataContext, cancellationToken);
                failedDataContexts = false;
            }

            return !failedDataContexts;
        }

        protected override async Task TriggerRemediation(FileDto file, AccountDto accountDto,
            NewStorage storage, ScanDto scan, CancellationToken cancellationToken)
        {

            using var tracer = TraceService.StartActiveSpan($"TaggingTriggerRemediation");

            // Each stored context produces exactly one published event, in the order the helper
            // returned them.
            foreach (var remediationDataContext in _remediationDataContexts)
            {
                // This check sits outside the try, so a cancellation seen here propagates without
                // the action being marked Failed.
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // Metadata is rebuilt for every context because the tagging configuration
                    // comes from each context's own remediation. Any exception thrown here reaches
                    // the catch below.
                    var (objectMetadata, scanMetadata, storageMetadata, accountMetadata, actionMetadata) =
                        GetMetadata(file, scan, storage, accountDto, remediationDataContext.Remediation);
                    // The storage protocol enum is converted to the event's ProtocolType, and
                    // ActionId links the event to the remediation action that was recorded for
                    // this context.
                    var remediationActionStartEvent =
          new RemediationActionStartEvent
          {
              ObjectId = file.Id,
              ObjectMetadata = objectMetadata,
              ScanMetadata = scanMetadata,
              StorageMetadata = storageMetadata,
              AccountMetadata = accountMetadata,
              StorageProtocolType = EnumParser.Convert<ProtocolType, StorageProtocolType>(storage.StorageType.ProtocolType),
              MessagePriority = scan.Priority,
              ScanInstanceId = remediationDataContext.ScanInstanceId,
              TenantId = _eventBusTenantProvider.TenantId,
              ActionDetails = new RemediationActionDetails
              {
                  ActionType = RemediationActionType.Tagging,
                  ActionMetadata = actionMetadata,
                  ActionId = remediationDataContext.ObjectRemediationAction.Id
              },
              RemediationType = (int)remediationDataContext.Remediation.Type
          };
                    await _eventBusService.PublishRemediationActionStartEvent(
                        remediationActionStartEvent, cancellationToken);
                }
                catch (Exception ex)
                {
                    // The action is marked Failed before the audit entry is written, whatever the
                    // token, and an audit entry that cannot be written does not replace the error.
                    await HandleRemediationFailure(file, storage, scan, remediationDataContext, ex, ObjectActionState.Failed,
                        _objectRemediationLogService, AuditLogLevel.Error, cancellationToken);

                    // Rethrowing ends the loop, so later contexts are not published, while events
                    // already published for earlier contexts remain sent.
                    throw new RemediationHandlerException($"{nameof(ObjectTaggerHandler)} error", ex);
                }
            }
        }

        /// <summary>
        /// Returns fallback values when the file has no scan result: Unknown, Allowed and an empty
        /// blocked reason. A value that cannot be parsed is logged and does not stop the metadata
        /// from being built.
        /// </summary>
        private static (ScanInstanceResultI ScanInstanceResultI, ScanResult.ResultI ResultI, string BlockedReason)
            ParseScanResults(FileDto file)
        {
            var scanInstanceResultI = ScanInstanceResultI.Unknown;
            var resultI = ScanResult.ResultI.Allowed;
            var blockedReason = string.Empty;

            if (file.ScanResult != null)
            {
                if (!EnumParser.TryParse(file.ScanResult.ScanResults.ScanAllResultI, out scanInstanceResultI))
                {
                    Log.Error("Could not parse result from Core {ScanResultI}",
                        file.ScanResult.ScanResults.ScanAllResultI);
                }

                if (!EnumParser.TryParse(file.ScanResult.ProcessInfo.Result, out resultI))
                {
                    Log.Error("Could not parse result from Core {ResultI}", file.ScanResult.ProcessInfo.Result);
                }

                // A null ProcessInfo or blocked reason becomes an empty string, so the tagging
                // metadata never carries null for it.
                blockedReason = file.ScanResult.ProcessInfo?.BlockedReason ?? string.Empty;
            }

            return (scanInstanceResultI, resultI, blockedReason);
        }

        private static
            (string ObjectMetadata, string ScanMetadata, string StorageMetadata, string AccountMetadata, string
            ActionMetadata) GetMetadata(
                FileDto file,
                ScanDto scan,
                NewStorage storage, AccountDto accountDto, RemediationDto remediationDto)
        {
            // The parsed results go only into the tagging action metadata. The file itself is
            // serialized separately below.
            var (scanInstanceResultI, resultI, blockedReason) = ParseScanResults(file);

            var objectMetadata = JsonParser<FileBaseDto>.Serialize(file);
            var scanMetadata = JsonParser<ScanDto>.Serialize(scan);
            var storageMetadata = JsonParser<NewStorage>.Serialize(storage);
            var accountMetadata = JsonParser<AccountDto>.Serialize(accountDto);
            // A missing or null tagging configuration throws here. It reaches TriggerRemediation's
            // catch and marks the action Failed. Read with System.Text.Json, as the message maps the
            // stored FileTagKey / FileTagType names for it only; the workers get the message's own names.
            var actionMetadata = JsonParser<FileTaggingMetadata>.Serialize(new FileTaggingMetadata
            {
                ScanInstanceResultI = scanInstanceResultI,
                ResultI = resultI,
                Timestamp = file.ScanResult?.GetScanDate().ToString("O",
                    System.Globalization.CultureInfo.InvariantCulture) ??
                            DateTime.UtcNow.ToString("O",
                                System.Globalization.CultureInfo.InvariantCulture),
                BlockedReason = blockedReason,
                TaggingConfigMessage =
                    JsonSerializer.Deserialize<ObjectTaggingConfigMessage>(remediationDto.Configuration) ??
                    throw new FailedToCreateMessagesException()
            });

            // All five strings must be non-blank. A single empty serialization fails the whole
            // event rather than sending a partial message.
            if (string.IsNullOrWhiteSpace(actionMetadata) || string.IsNullOrWhiteSpace(objectMetadata) ||
                string.IsNullOrWhiteSpace(scanMetadata) || string.IsNullOrWhiteSpace(storageMetadata) ||
                string.IsNullOrWhiteSpace(accountMetadata))
            {
                throw new FailedToCreateMessagesException();
            }

            return (objectMetadata, scanMetadata, storageMetadata, accountMetadata, actionMetadata);
        }
        /// <summary>
        /// Each context applies its own cannot-be-applied update and is given the shared status
        /// cache from the base class.
        /// </summary>
        private async Task UpdateRemediationActions(RemediationDataContext remediationDataContext, CancellationToken cancellationToken = default)
        {
            await remediationDataContext.UpdateRemediationActionCannotBeApplied(RemediationStatusCachedProvider,
                cancellationToken);
        }
    }
}
