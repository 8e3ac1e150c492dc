/*
 * Loads the records one remediation run needs for an object and builds per-type remediation data
 * contexts from a workflow's enabled remediations. InitRemediationData resolves a chain of cached
 * lookups: file, then scan and storage from the file, account from the storage, and workflow from
 * the scan. It throws on the first missing record. Each Initialize method filters the workflow's
 * remediations by type and pairs each one with an object remediation action, either reused from
 * the file or newly created. It collects these into contexts and then registers the matching
 * actions with the remediation status cache before returning them. Sanitization can also rewrite a
 * remediation's configuration to carry ReplaceOriginalObject.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.database.common;
using jalridex.mdss.optel;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace jalridex.mdss.remediations.service
{
    internal sealed class InitRemediationDataHelper : IInitRemediationDataHelper
    {
        /// <summary>
        /// Write-through provider for file records; of all the injected providers, only this one is
        /// rejected with ArgumentNullException when null.
        /// </summary>
        private readonly IWriteThroughCachedProvider<FileDto> _fileCachedProvider;
        private readonly IReadCachedProvider<ScanDto> _scanCachedProvider;
        private readonly IReadCachedProvider<NewStorage> _storageCachedProvider;
        private readonly IReadCachedProvider<AccountDto> _accountCachedProvider;
        private readonly IReadCachedProvider<WorkflowDto> _workflowCachedProvider;
        /// <summary>
        /// Receives the object remediation actions of each remediation type once its contexts are
        /// built.
        /// </summary>
        private readonly IRemediationStatusCachedProvider _remediationStatusCachedProvider;
        private readonly ITraceService _traceService;
        /// <summary>
        /// Message logged when an Initialize method is called with a blank scan instance id and
        /// returns an empty list.
        /// </summary>
        private const string ScanInstanceIdCannotBeNull = "Scan Instance Id cannot be null";
        public InitRemediationDataHelper(
            IWriteThroughCachedProvider<FileDto> fileCachedProvider, 
            IReadCachedProvider<ScanDto> scanCachedProvider,
            IReadCachedProvider<NewStorage> storageCachedProvider,
            IReadCachedProvider<AccountDto> accountCachedProvider,
            IReadCachedProvider<WorkflowDto> workflowCachedProvider,
            IRemediationStatusCachedProvider remediationStatusCachedProvider,
            ITraceService traceService)
        {
            _scanCachedProvider = scanCachedProvider;
            _storageCachedProvider = storageCachedProvider;
            _accountCachedProvider = accountCachedProvider;
            _workflowCachedProvider = workflowCachedProvider;
            _remediationStatusCachedProvider = remediationStatusCachedProvider;
            _traceService = traceService;
            _fileCachedProvider = fileCachedProvider ?? throw new ArgumentNullException(nameof(fileCachedProvider));
        }

        /// <summary>
        /// The lookups run in sequence because each id comes from an earlier record: ScanId and
        /// StorageId from the file, AccountId from the storage, and WorkflowId from the scan. The
        /// first null result throws MissingDbRecordException tagged with the MissingPrerequisite of
        /// that record kind, and no later lookup runs.
        /// </summary>
        public async Task<(FileDto file, ScanDto scanDto, NewStorage storageDto, AccountDto accountDto,WorkflowDto workflowDto)> InitRemediationData(string objectId, CancellationToken cancellationToken = default)
        {
            // Cancellation is checked once before any lookup; after that the token is only passed
            // on to the providers.
            cancellationToken.ThrowIfCancellationRequested();

            // The span stays open until the method returns or throws, so it covers all five
            // lookups.
            using var tracer = _traceService.StartActiveSpan("InitRemediationData");

            var file = await _fileCachedProvider.GetById(objectId, cancellationToken);
            
            var fileDto = file ?? throw new MissingDbRecordException($"Failed to process file because db record is missing: File with ID {objectId}", MissingPrerequisite.Files);

            var scan = await _scanCachedProvider.GetById(fileDto.ScanId, cancellationToken);

            var scanDto = scan ?? throw new MissingDbRecordException($"Failed to process file because db record is missing: Scan with ID {fileDto.ScanId}", MissingPrerequisite.Scans);

            var storage = await _storageCachedProvider.GetById(fileDto.StorageId, cancellationToken);

            var storageDto = storage ?? throw new MissingDbRecordException($"Failed to process file because db record is missing: Storage with ID {fileDto.StorageId}", MissingPrerequisite.Storages);

            // The account is resolved through the storage record, so a storage with an unknown
            // AccountId fails here even when the file and scan exist.
            var account = await _accountCachedProvider.GetById(storageDto.AccountId, cancellationToken);

            var accountDto = account ?? throw new MissingDbRecordException($"Failed to process file because db record is missing: Account with ID {storageDto.AccountId}", MissingPrerequisite.Accounts);

            var workflow = await _workflowCachedProvider.GetById(scanDto.WorkflowId, cancellationToken);

            var workflowDto = workflow ?? throw new MissingDbRecordException($"Failed to process file because db record is missing: workflow with ID {scanDto.WorkflowId}", MissingPrerequisite.Workflow);

            return (fileDto, scanDto, storageDto, accountDto, workflowDto);
        }

        /// <summary>
        /// Builds one context for each non-null, enabled Block remediation. A null, empty or
        /// whitespace scanInstanceId logs an error and returns an empty list without touching the
        /// status cache.
        /// </summary>
        public async Task<IEnumerable<RemediationDataContext>> InitializeBlockedRemediations(FileDto file, WorkflowDto workflowDto, string scanInstanceId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var contexts = new List<RemediationDataContext>();

            if (string.IsNullOrWhiteSpace(scanInstanceId))
            {
                Log.Error(ScanInstanceIdCannotBeNull);
                return contexts;
            }

            var blockRemediations =
                workflowDto.Remediations.Where(o => o != null && o.IsEnabled && o.Type == RemediationType.Block);

            foreach (RemediationDto blockRemediation in blockRemediations)
            {
                // The span is started and disposed inside each iteration, so there is one span per
                // remediation.
                using var tracer = _traceService.StartActiveSpan("InitializeBlockedRemediations");
                InitializeRemediationDataContext(file, workflowDto, scanInstanceId, contexts, blockRemediation);
            }

            // This runs even when no Block remediation matched, and then passes an empty sequence
            // of actions to the status cache.
            await InitializeRemediationStatusCache(file.Id, RemediationType.Block, contexts, cancellationToken);

            return contexts;
        }

        /// <summary>
        /// Same flow as the Block case, selecting enabled Allow remediations instead.
        /// </summary>
        public async Task<IEnumerable<RemediationDataContext>> InitializeAllowedRemediations(FileDto file, WorkflowDto workflowDto, string scanInstanceId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var contexts = new List<RemediationDataContext>();

            if (string.IsNullOrWhiteSpace(scanInstanceId))
            {
                Log.Error(ScanInstanceIdCannotBeNull);
                return contexts;
            }

            var allowedRemediations =
                workflowDto.Remediations.Where(o => o != null && o.IsEnabled && o.Type == RemediationType.Allow);

            foreach (RemediationDto allowedRemediation in allowedRemediations)
            {
                using var tracer = _traceService.StartActiveSpan("InitializeAllowedRemediations");
                InitializeRemediationDataContext(file, workflowDto, scanInstanceId, contexts, allowedRemediation);
            }

            await InitializeRemediationStatusCache(file.Id, RemediationType.Allow, contexts, cancellationToken);

            return contexts;
        }

        /// <summary>
        /// Sanitize remediations produce contexts only for an Infected file, and
        /// CleanUpRetentionPeriodExpiredObjects remediations only for a Clean file. Both kinds go
        /// into one list, and the status cache is then initialized once per type.
        /// </summary>
        public async Task<IEnumerable<RemediationDataContext>> InitializeSanitizationRemediations(FileDto file, WorkflowDto workflowDto, string scanInstanceId, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var tracer = _traceService.StartActiveSpan("InitializeSanitizationRemediations");

            var contexts = new List<RemediationDataContext>();

            if (string.IsNullOrWhiteSpace(scanInstanceId))
            {
                Log.Error(ScanInstanceIdCannotBeNull);
                return contexts;
            }

            // Read once from the workflow's anti-malware remediation and applied to every
            // Move-handled remediation below.
            var shouldReplaceOriginalObject = GetShouldReplaceProperty(workflowDto);

            // Like the other filters this one skips null entries.
            var sanitizeRemediations = workflowDto.Remediations.Where(r => r != null && r.Type == RemediationType.Sanitize && r.IsEnabled);

            foreach (var remediation in sanitizeRemediations)
            {
                // A file whose result is not Infected gets no Sanitize context, even though the
                // remediation is enabled.
                if (file.ScanResult.ProcessInfo.ResultI == ResultI.Infected)
                {
                    if (CheckIfReplaceCanBeApplied(shouldReplaceOriginalObject, remediation))
                    {
                        // This assigns to the RemediationDto held in workflowDto.Remediations, so
                        // the rewritten configuration is visible to anything else using the same
                        // workflow object. Setting the key again on a later call leaves it true.
                        remediation.Configuration = AppendRemediationConfigWithShouldReplace(remediation);
                    }


                    InitializeRemediationDataContext(file, workflowDto, scanInstanceId, contexts, remediation);
                }
            }
            
            var cleanRemediations = workflowDto.Remediations.Where(r => r != null && r.Type == RemediationType.CleanUpRetentionPeriodExpiredObjects && r.IsEnabled);

            foreach (var remediation in cleanRemediations)
            {
                if (file.ScanResult.ProcessInfo.ResultI == ResultI.Clean)
                {
                    if (CheckIfReplaceCanBeApplied(shouldReplaceOriginalObject, remediation))
                    {
                        remediation.Configuration = AppendRemediationConfigWithShouldReplace(remediation);
                    }
                    InitializeRemediationDataContext(file, workflowDto, scanInstanceId, contexts, remediation);
                }
            }

            // InitializeRemediationStatusCache filters contexts by type, so each of these two
            // calls registers only its own actions. For example, two Sanitize contexts and no
            // clean-up contexts give two actions to the first call and an empty sequence to the
            // second.
            await InitializeRemediationStatusCache(file.Id, RemediationType.Sanitize, contexts, cancellationToken);
            await InitializeRemediationStatusCache(file.Id, RemediationType.CleanUpRetentionPeriodExpiredObjects, contexts, cancellationToken);

            return contexts;
        }

        /// <summary>
        /// True only when the anti-malware configuration asks to replace the original and this
        /// remediation's handling type is Move.
        /// </summary>
        private static bool CheckIfReplaceCanBeApplied(bool shouldReplaceOriginalObject, RemediationDto remediationDto)
        {
            return shouldReplaceOriginalObject && remediationDto.HandlingType == RemediationHandlingType.Move;
        }

        /// <summary>
        /// Uses the Configuration of the first non-null AntiMalware remediation, read as
        /// DeepCdrRemediationConfigDto. If the deserializer returns null or ReplaceOriginalObject
        /// is null, the result is false.
        /// </summary>
        private static bool GetShouldReplaceProperty(WorkflowDto workflowDto)
        {
            return JsonParser<DeepCdrRemediationConfigDto>
                       .Deserialize(workflowDto.Remediations
                                                .FirstOrDefault(r => r != null && r.Type == RemediationType.AntiMalware)?.Configuration)
                   ?.ReplaceOriginalObject ?? false;
        }


        /// <summary>
        /// Parses the configuration as JSON and sets ReplaceOriginalObject to true; for example,
        /// {"a":1} gains a ReplaceOriginalObject: true member beside a. A literal null document
        /// becomes a new object holding only that member. A failure while parsing or setting the
        /// member is logged, and the original configuration is returned, or an empty string if it
        /// was null.
        /// </summary>
        private static string AppendRemediationConfigWithShouldReplace(RemediationDto remediationDto)
        {
            try
            {
                var jsonNode = JsonNode.Parse(remediationDto.Configuration) ?? new JsonObject();
                jsonNode["ReplaceOriginalObject"] = true;
                return jsonNode.ToString();
            }
            catch (Exception e)
            {
                Log.Error(e, "Could not append remediation config with should replace original object property");
                return remediationDto.Configuration ?? string.Empty;
            }
        }


        /// <summary>
        /// Notify and Skip handling always get a newly created action with a fresh id, even when
        /// the file already has one of the same action type. Other handling types reuse the file's
        /// first action whose ObjectActionType matches, and create one only when none exists. The
        /// context is appended to the caller's list.
        /// </summary>
        private static void InitializeRemediationDataContext(FileDto file, WorkflowDto workflowDto, string scanInstanceId,
            List<RemediationDataContext> contexts, RemediationDto remediation)
        {
            var actionType = remediation.GetObjectActionTypeByRemediation();

            var objectRemediationAction = remediation.HandlingType switch
            {
                RemediationHandlingType.Notify or RemediationHandlingType.Skip => CreateObjectRemediationAction(
                    file, actionType,
                    remediation),
                _ => file.ObjectRemediationActions
                         .Find(o => o.ObjectActionType == actionType)
                     ?? CreateObjectRemediationAction(file, actionType, remediation)
            };

            contexts.Add(
                new RemediationDataContext
                {
                    ObjectRemediationAction = objectRemediationAction,
                    Remediation = remediation,
                    ScanInstanceId = scanInstanceId,
                    IsObjectScanned = file.IsScanned(),
                    WorkflowDto = workflowDto
                }
            );
        }

        /// <summary>
        /// Same action selection as InitializeRemediationDataContext, but it fills a
        /// DiscoveryRemediationDataContext, which carries no scan instance id.
        /// </summary>
        private static void InitializeDiscoveryRemediationDataContext(FileDto file, WorkflowDto workflowDto,
            List<DiscoveryRemediationDataContext> remediationDataContexts, RemediationDto remediation)
        {
            var actionType = remediation.GetObjectActionTypeByRemediation();

            var objectRemediationAction = remediation.HandlingType switch
            {
                RemediationHandlingType.Notify or RemediationHandlingType.Skip => CreateObjectRemediationAction(
                    file, actionType,
                    remediation),
                _ => file.ObjectRemediationActions
                         .Find(o => o.ObjectActionType == actionType)
                     ?? CreateObjectRemediationAction(file, actionType, remediation)
            };

            remediationDataContexts.Add(
                new DiscoveryRemediationDataContext
                {
                    ObjectRemediationAction = objectRemediationAction,
                    Remediation = remediation,
                    IsObjectScanned = file.IsScanned(),
                    WorkflowDto = workflowDto
                }
            );
        }

        /// <summary>
        /// scanInstanceId defaults to null, yet a null or blank value still logs an error and
        /// returns an empty list.
        /// </summary>
        public async Task<IEnumerable<RemediationDataContext>> InitializeScanFileVersionsRemediation(
            FileDto file, WorkflowDto workflowDto, string? scanInstanceId = null, CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var tracer = _traceService.StartActiveSpan("InitializeObjectRemediationActions");
           
            var contexts = new List<RemediationDataContext>();

            if (string.IsNullOrWhiteSpace(scanInstanceId))
            {
                Log.Error(ScanInstanceIdCannotBeNull);
                return contexts;
            }

            var scanFileVersionsRemediation =
                workflowDto.Remediations.Where(o =>
                    o != null && o.IsEnabled && o.Type == RemediationType.AllowAfterScanFileVersions);

            foreach (RemediationDto remediation in scanFileVersionsRemediation)
            {
                InitializeRemediationDataContext(file, workflowDto, scanInstanceId, contexts, remediation);
            }

            await InitializeRemediationStatusCache(
                file.Id, RemediationType.AllowAfterScanFileVersions, contexts,
                cancellationToken);

            return contexts;
        }


        /// <summary>
        /// Unlike the other Initialize methods, this checks neither cancellation up front nor a
        /// scan instance id.
        /// </summary>
        public async Task<IEnumerable<DiscoveryRemediationDataContext>> InitializeDiscoveredRemediations(FileDto fileDto, WorkflowDto workflowDto, CancellationToken cancellationToken = default)
        {
            using var tracer = _traceService.StartActiveSpan("InitializeObjectRemediationActions");

            var remediationDataContexts = new List<DiscoveryRemediationDataContext>();

            var discoveryRemediations = workflowDto.Remediations.Where(o => o != null && o.IsEnabled && o.Type == RemediationType.DiscoveryHandle);

            foreach (var remediation in discoveryRemediations)
            {
                InitializeDiscoveryRemediationDataContext(fileDto, workflowDto, remediationDataContexts, remediation);
            }

            await InitializeRemediationStatusCache(fileDto.Id, RemediationType.DiscoveryHandle, remediationDataContexts, cancellationToken);

            return remediationDataContexts;
        }

        /// <summary>
        /// First throws InvalidOperationException when no enabled Tagging remediation exists, and
        /// only the first match is used. Handling type is not consulted here, so an existing action
        /// of the same action type is reused even for Notify or Skip. scanInstanceId is stored as
        /// given, including null.
        /// </summary>
        public async Task<IEnumerable<RemediationDataContext>> InitializeTaggingRemediation(FileDto file, WorkflowDto workflowDto, string? scanInstanceId = null, CancellationToken cancellationToken = default)
        {
            using var tracer = _traceService.StartActiveSpan("InitializeObjectRemediationActions");
            
            var taggingRemediation = workflowDto.Remediations.First(r => r != null && r.Type == RemediationType.Tagging && r.IsEnabled);
            
            var objectRemediationAction = file.ObjectRemediationActions
                                              .Find(o => o.ObjectActionType == taggingRemediation.GetObjectActionTypeByRemediation())
                                          ?? CreateObjectRemediationAction(file, taggingRemediation.GetObjectActionTypeByRemediation(), taggingRemediation);

            var contexts = new List<RemediationDataContext>(1)
            {
                new()
                {
                    ObjectRemediationAction = objectRemediationAction,
                    Remediation = taggingRemediation,
                    ScanInstanceId = scanInstanceId,
                    IsObjectScanned = file.IsScanned(),
                    WorkflowDto = workflowDto
                }
            };

            await InitializeRemediationStatusCache(file.Id, RemediationType.Tagging, contexts, cancellationToken);

            return contexts;
        }

        /// <summary>
        /// Every created action gets a new Guid id and takes its file id, tenant and scan-completed
        /// time from the file. Its initial state comes from GetObjectActionState.
        /// </summary>
        private static ObjectRemediationActionDto CreateObjectRemediationAction(FileDto file,
            ObjectActionType ObjectActionType, RemediationDto remediation) =>
            new ObjectRemediationAction
            {
                FileId = file.Id, FileScanCompletedTime = file.FileProcessingDetails.ScanCompletedTime,
                TenantId = file.TenantId,
                Id = Guid.NewGuid().ToString(),
                ObjectActionType = ObjectActionType,
                ObjectActionState = GetObjectActionState(file.IsScanned(), remediation),
                RemediationId = remediation.Id
            }.ToObjectRemediationActionDto();


        /// <summary>
        /// The Where and Select are deferred, so the contexts are filtered by Remediation.Type only
        /// when the status provider enumerates the sequence.
        /// </summary>
        private async Task InitializeRemediationStatusCache(string fileId, RemediationType remediationType,
            IEnumerable<RemediationDataContextBase> contexts, CancellationToken cancellationToken)
        {
            var objectRemediationActionDtos =
                contexts.Where(c => c.Remediation.Type == remediationType).Select(c => c.ObjectRemediationAction);

            await _remediationStatusCachedProvider.InitializeActions(fileId, remediationType,
                objectRemediationActionDtos, cancellationToken);
        }

        /// <summary>
        /// A scanned file starts every action as Pending, and an unscanned file starts
        /// DiscoveryHandle actions as Pending. For example, an unscanned file with a Block
        /// remediation gets Completed.
        /// </summary>
        private static ObjectActionState GetObjectActionState(bool isObjectScanned, RemediationDto remediation)
        {
            if (isObjectScanned) return ObjectActionState.Pending;

            if (!isObjectScanned && remediation.Type == RemediationType.DiscoveryHandle)
                return ObjectActionState.Pending;

            return ObjectActionState.Completed;
        }
    }
}
