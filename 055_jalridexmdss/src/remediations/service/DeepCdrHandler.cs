/*
 * Decides whether an object's original copy can go through Deep CDR handling and, when it can,
 * starts that handling over the event bus. CanBeScheduled screens the planned actions.
 * CanDoRemediation looks up the object's identity and runs a chain of skip checks, each of which
 * records action states through UpdateObjectRemediationActions before returning false.
 * TriggerRemediation works out where the sanitized copy goes, reads cached content keyed by file
 * id, runs a pre-process RPC and publishes a start event. Failures there append failed action
 * entries, persist them and rethrow wrapped in RemediationHandlerException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdss.caching;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;
using Serilog;

namespace jalridex.mdss.remediations.service
{
	/// <summary>
	/// TriggerRemediation overrides a step of RemediationHandler, while the helpers below set
	/// action states on the File instance and persist them through _fileProvider.
	/// </summary>
	internal sealed class DeepCdrHandler : RemediationHandler, IDeepCdrHandler
    {
        private readonly IEventBusService _eventBusService;
        private readonly IStorageProvider _storageProvider;
        private readonly IObjectIdentityHelper _objectIdentityHelper;
        private readonly IFileProvider _fileProvider;
        private readonly ICacheHashService _cacheHashService;
        private readonly IMetaDefenderCoreProvider _metaDefenderCoreProvider;
        /// <summary>
        /// Expiration span passed on every cache read of the remediation content in
        /// TriggerRemediation.
        /// </summary>
        private readonly TimeSpan _expirationTimeSpan = TimeSpan.FromDays(1);

        public DeepCdrHandler(
            IEventBusService eventBusService, 
            IStorageProvider storageProvider, 
            IObjectIdentityHelper objectIdentityHelper, 
            IFileProvider fileProvider, 
            ICacheServiceFactory cacheServiceFactory,
            IMetaDefenderCoreProvider metaDefenderCoreProvider)
        {
	        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
	        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
            _objectIdentityHelper = objectIdentityHelper ?? throw new ArgumentNullException(nameof(objectIdentityHelper));
            _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));

            // The hash service is built here from the factory, which is not kept; a null factory
            // throws before CreateHashService is called.
            _cacheHashService = (cacheServiceFactory ?? throw new ArgumentNullException(nameof(cacheServiceFactory))).CreateHashService(2);
            _metaDefenderCoreProvider = metaDefenderCoreProvider ?? throw new ArgumentNullException(nameof(metaDefenderCoreProvider));
        }

        /// <summary>
        /// True when at least one action of type MOVE, DELETE, QUARANTINE or
        /// DEEP_CDR_SANITIZED_FILE_HANDLING is still PLANNED; an empty sequence gives false.
        /// </summary>
        public bool CanBeScheduled(IEnumerable<ObjectRemediationAction> plannedRemediations)
        {
            return plannedRemediations.Any(o => (o.ObjectActionType == ObjectActionType.MOVE ||
                                                 o.ObjectActionType == ObjectActionType.DELETE ||
                                                 o.ObjectActionType == ObjectActionType.QUARANTINE ||
                                                 o.ObjectActionType == ObjectActionType.DEEP_CDR_SANITIZED_FILE_HANDLING) &&
                                                o.ObjectActionState == ObjectActionState.PLANNED);
        }

        /// <summary>
        /// Returns true only for an ORIGINAL identity that passes every check; each earlier exit
        /// first records the action states, so a false result also means the file record was
        /// updated.
        /// </summary>
        public async Task<bool> CanDoRemediation(File file, Storage storage, Scan scan, CancellationToken cancellationToken = default)
        {
	        cancellationToken.ThrowIfCancellationRequested();

            var objectLogInfo = file.GetLogInfo();
            var storageLogInfo = storage.GetLogInfo();
            var scanLogInfo = scan.GetLogInfo();

            // Identity is resolved from path, hash, storage id, the scan's processing type and
            // last-modified time; it comes first because every later branch passes it to
            // UpdateObjectRemediationActions.
            ObjectIdentity objectIdentity = await _objectIdentityHelper.Get(new ObjectIdentityQueryData(file.Path, file.Hash, storage.Id, scan.ScanType.GetProcessingType(), file.LastModified), cancellationToken).ConfigureAwait(false);
            if (objectIdentity is null)
            {
                Log.Warning($"Object identity cannot be found for object {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template}",
                    objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
                // A null identity makes UpdateObjectRemediationActions mark both Deep CDR actions
                // NOT_APPLICABLE.
                await UpdateObjectRemediationActions(file, storage, null, cancellationToken).ConfigureAwait(false);
                return false;
            }

            if (ObjectIsMovedOrDeleted(file))
            {
	            await UpdateObjectRemediationActions(file, storage, objectIdentity, cancellationToken).ConfigureAwait(false); 
                return false;
            }

            if (SanitizationFailed(file, storage))
            {
                Log.Information($"Skipped sanitization for object {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template} because sanitization failed for this object",
                    objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
                await UpdateObjectRemediationActions(file, storage, objectIdentity, cancellationToken).ConfigureAwait(false); 
                return false;
            }

            // Empty files are skipped unless their extension is txt in any case: an empty
            // report.TXT lowers to txt and continues, while an empty report.pdf stops here.
            if (file.IsEmpty() && file.Path.GetExtensionWithoutDot().ToLower() != "txt")
            {
	            Log.Information($"Skipped sanitization for object {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template} because the object is empty",
		            objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
                await UpdateObjectRemediationActions(file, storage, objectIdentity, cancellationToken).ConfigureAwait(false); 
	            return false;
            }

            // A scan result without a converted file name gives no name for the sanitized copy, so
            // the object is skipped.
            if (FileHasNoOutputFileNameDefined(file))
            {
	            Log.Information($"Skipped sanitization for object {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template} because the filename is empty",
		            objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
	            await UpdateObjectRemediationActions(file, storage, objectIdentity, cancellationToken).ConfigureAwait(false);
                return false;
            }

            // Sanitized, remediated or unsanitized identities fall through to the final skip,
            // where UpdateObjectRemediationActions maps each type to its recorded states.
            if (objectIdentity.Type == ObjectIdentityType.ORIGINAL)
            {
	            return true;
            }

            Log.Information($"Skipped sanitization for object {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template} because this is not the original object",
                objectLogInfo.DataObjects.Concat(storageLogInfo.DataObjects).Concat(scanLogInfo.DataObjects).ToArray());
            await UpdateObjectRemediationActions(file, storage, objectIdentity, cancellationToken).ConfigureAwait(false); 
            return false;
        }

        /// <summary>
        /// Builds the sanitized copy's name, path and target storage, then hands the work to other
        /// services over the event bus; when no cached content exists for the file it only logs.
        /// </summary>
        protected override async Task TriggerRemediation(File file, Storage storage, Scan scan, CancellationToken cancellationToken)
        {
	        cancellationToken.ThrowIfCancellationRequested();

            try
            {
                var sanitizedFileRemediationConfig = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig;

                Storage storageToUploadObject = storage;
	            var cdrConvertedName = file.ScanResult.GetConvertedDestinationFileName();
	            var sanitizedObjectName = cdrConvertedName;
	            // Without a separate target storage the sanitized copy sits beside the original:
	            // for path /in/a.docx, name a.docx and converted name a.pdf, the path becomes
	            // /in/a.pdf.
	            var sanitizedObjectPath = file.Path.Replace(file.Name, sanitizedObjectName);

                if (sanitizedFileRemediationConfig.IsEnabled)
                {
                    // When the sanitized-file config is enabled, the copy goes to the storage
                    // named in its move config, and the path is rebuilt for that storage.
                    storageToUploadObject = await _storageProvider.GetById(sanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId, cancellationToken).ConfigureAwait(false);

                    // With KeepFolderStructure the name keeps the folder path relative to the
                    // source storage instead of only the converted file name.
                    if (storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure)
                    {
                        sanitizedObjectName = GetObjectNameWithFolderStructure(storage.Source, sanitizedObjectPath);
                    }

                    sanitizedObjectPath =
                        GetObjectPathInDestinationStorage(storageToUploadObject, sanitizedObjectName);

                }

                // Cached content keyed by file id supplies the Core id; each read uses the one-day
                // span from _expirationTimeSpan.
                var remediationObjectContent = await _cacheHashService
                    .GetSlideExpiration<RemediationObjectContent>(file.Id, _expirationTimeSpan, cancellationToken)
                    .ConfigureAwait(false);

                if (remediationObjectContent is not null)
                {
                    // The clone takes the bare converted name but the computed path, so with
                    // folder structure kept only the path reflects the destination layout.
                    var sanitizedObjectBase = file.CloneToFileBase(cdrConvertedName, sanitizedObjectPath);
                    MetaDefenderCore metaDefenderCore = await _metaDefenderCoreProvider
                        .GetById(remediationObjectContent.MetadefenderCoreId, cancellationToken)
                        .ConfigureAwait(false);
                    
                    // The pre-process RPC is sent against the source storage with
                    // HANDLE_ORIGINAL_FILE, whichever target storage is used.
                    RemediationActionPreProcessRpcResponse response = await _eventBusService.PublishRpc<RemediationActionPreProcessRpcResponse>
                    (
                         new RemediationActionPreProcessRpcEvent(
                             file.JsonSerialize() ?? string.Empty,
                             storage.JsonSerialize() ?? string.Empty,
                             scan.JsonSerialize() ?? string.Empty,
                             RemediationActionType.HANDLE_ORIGINAL_FILE,
                             storage.StorageType.ProtocolType.Convert()),
                        cancellationToken).ConfigureAwait(false);

                    // A FAILED result throws OperationCanceledException carrying the error
                    // details; the catch below turns it into failed action entries like any other
                    // error.
                    if (response.PreProcessResult.Result == PreProcessRemediationResult.FAILED)
                    {
                        throw new OperationCanceledException(response.PreProcessResult.RemediationError!.Details);
                    }
                    
                    // The file is re-read after the RPC so the start event carries the record as
                    // stored after pre-processing, not the instance passed in.
                    var currentFile = await _fileProvider.GetById(file.Id, cancellationToken).ConfigureAwait(false);
                    
                    if (!sanitizedFileRemediationConfig.IsEnabled)
                    {
                        // Same-storage case: the event targets the source storage and carries the
                        // pre-process result, with the final storage slot null.
                        await _eventBusService.PublishRemediationActionStartEvent(
                                new RemediationActionStartEvent(
                                    file.Id,
                                    currentFile.JsonSerialize() ?? string.Empty,
                                    scan.JsonSerialize() ?? string.Empty,
                                    storage.JsonSerialize() ?? string.Empty,
                                    RemediationActionType.HANDLE_ORIGINAL_FILE,
                                    new ObjectSanitizationEventData(
                                            file.ScanResult.SessionCookie, 
                                            metaDefenderCore.ApiKey, 
                                            metaDefenderCore.Url,
                                            file.ScanResult.DataId,
                                            sanitizedObjectBase.JsonSerialize() ?? string.Empty,
                                            cdrConvertedName,
                                            response.PreProcessResult, 
                                            null, 
                                            null)
                                        .JsonSerialize() ?? string.Empty,
                                    storage.StorageType.ProtocolType.Convert()), cancellationToken)
                            .ConfigureAwait(false);
                    } else
                    {
                        // Separate-storage case: the event targets the destination storage and its
                        // protocol, leaves the pre-process result null, and passes the source
                        // storage serialized in the last slot.
                        await _eventBusService.PublishRemediationActionStartEvent(
                                new RemediationActionStartEvent(
                                    file.Id,
                                    currentFile.JsonSerialize() ?? string.Empty,
                                    scan.JsonSerialize() ?? string.Empty,
                                    storageToUploadObject.JsonSerialize() ?? string.Empty,
                                    RemediationActionType.HANDLE_ORIGINAL_FILE,
                                    new ObjectSanitizationEventData(
                                        file.ScanResult.SessionCookie,
                                        metaDefenderCore.ApiKey,
                                        metaDefenderCore.Url,
                                        file.ScanResult.DataId,
                                        sanitizedObjectBase.JsonSerialize() ?? string.Empty,
                                        cdrConvertedName,
                                        null,
                                        null,
                                        storage.JsonSerialize() ?? string.Empty) 
                                    
                                    .JsonSerialize() ?? string.Empty, 
                                    storageToUploadObject.StorageType.ProtocolType.Convert()), cancellationToken)
                            .ConfigureAwait(false);
                    }
                }
                else
                {
                    // A cache miss is only logged: no exception is thrown and no action state is
                    // changed.
                    Log.Error("MetaDefender Core information for object {ObjectName}-{ObjectId} was not found in cache", file.Name, file.Id);
                }
            } catch (Exception e) {
                // Failures append new FAILED entries for both Deep CDR actions, persist the list
                // and rethrow wrapped; an unmapped handling type makes GetObjectActionType throw
                // here instead.
                ObjectActionType objectActionType = GetObjectActionType(storage);
                SetObjectRemediationActionOnFailed(file, e, objectActionType, ObjectActionState.FAILED);
                await _fileProvider.Update(file.Id, FileUpdateDefinitions.UpdateObjectRemediationActions(file.ObjectRemediationActions), cancellationToken).ConfigureAwait(false);

                throw new RemediationHandlerException("DeepCdrHandler error", e);
            }
        }

        /// <summary>
        /// True when ScanResult is null, since the chain then yields null and ?? gives true, or
        /// when the converted name is null, empty or whitespace.
        /// </summary>
        private static bool FileHasNoOutputFileNameDefined(File file)
        {
	        return file.ScanResult?.GetConvertedDestinationFileName().IsNullOrWhiteSpace() ?? true;
        }

        /// <summary>
        /// Maps the configured handling of the original file to the action type used to find and
        /// record its entry; any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private static ObjectActionType GetObjectActionType(Storage storage)
        {
            return storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.DeepCdrOriginalFileHandlingType switch
            {
                DeepCdrOriginalObjectHandlingType.DELETE => ObjectActionType.DELETE,
                DeepCdrOriginalObjectHandlingType.QUARANTINE => ObjectActionType.QUARANTINE,
                DeepCdrOriginalObjectHandlingType.MOVE => ObjectActionType.MOVE,
                _ => throw new ArgumentOutOfRangeException(nameof(storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.DeepCdrOriginalFileHandlingType))
            };
        }

        /// <summary>
        /// Update object remediation actions of the object that is considered for remediation
        /// <param name="file">The object considered for remediation.</param>
        /// <param name="storage">We should update object remediation actions of this storage.</param>
        /// <param name="currentObjectIdentity">The object identity</param>
        /// <param name="cancellationToken"></param>
        /// </summary>
        private async Task UpdateObjectRemediationActions(File file, Storage storage, ObjectIdentity currentObjectIdentity, CancellationToken cancellationToken = default)
        {
	        cancellationToken.ThrowIfCancellationRequested();

            ObjectActionType objectActionType = GetObjectActionType(storage);
            try
            {
                // First throws when either entry is missing; the catch then appends two
                // NOT_APPLICABLE entries holding the exception, and the final update still saves
                // the list.
                ObjectRemediationAction sanitizationRemediationAction = file.ObjectRemediationActions.First(o => o.ObjectActionType == ObjectActionType.DEEP_CDR_SANITIZED_FILE_HANDLING);
                ObjectRemediationAction deepCdrHandlingRemediationAction = file.ObjectRemediationActions.First(o => o.ObjectActionType == objectActionType);

                // A null identity is saved at once and returns, so the final update below does not
                // run.
                if (currentObjectIdentity == null)
                {
                    sanitizationRemediationAction.ObjectActionState = ObjectActionState.NOT_APPLICABLE;
                    deepCdrHandlingRemediationAction.ObjectActionState = ObjectActionState.NOT_APPLICABLE;
                    await _fileProvider.Update(file.Id, FileUpdateDefinitions.UpdateObjectRemediationActions(file.ObjectRemediationActions), cancellationToken).ConfigureAwait(false);
                    return;
                }

                // The type checks are separate ifs; a type matched by none leaves both states
                // unchanged, yet the list is still saved below.
                if (currentObjectIdentity.Type == ObjectIdentityType.ORIGINAL)
                {
                    sanitizationRemediationAction.ObjectActionState = ObjectActionState.NOT_APPLICABLE;
                    deepCdrHandlingRemediationAction.ObjectActionState = ObjectActionState.NOT_APPLICABLE;
                }

                if (currentObjectIdentity.Type == ObjectIdentityType.SANITIZED)
                {
                    sanitizationRemediationAction.ObjectActionState = ObjectActionState.SUCCESSFUL;
                    deepCdrHandlingRemediationAction.ObjectActionState = ObjectActionState.IN_PROGRESS;
                }

                if (currentObjectIdentity.Type == ObjectIdentityType.REMEDIATED_ORIGINAL)
                {
                    sanitizationRemediationAction.ObjectActionState = ObjectActionState.SUCCESSFUL;
                    deepCdrHandlingRemediationAction.ObjectActionState = ObjectActionState.SUCCESSFUL;
                }

                if (currentObjectIdentity.Type == ObjectIdentityType.REMEDIATED_SANITIZED)
                {
                    sanitizationRemediationAction.ObjectActionState = ObjectActionState.SUCCESSFUL;
                    deepCdrHandlingRemediationAction.ObjectActionState = ObjectActionState.SUCCESSFUL;
                }

                // An unsanitized identity also marks the revert-encryption triggered action
                // SUCCESSFUL and saves the triggered actions before the remediation states; Single
                // throws unless exactly one such action exists, which lands in the catch.
                if (currentObjectIdentity.Type == ObjectIdentityType.UNSANITIZED)
                {
                    ObjectTriggeredAction objectTriggeredAction = file.ObjectTriggeredActions.Single(o => o.TriggeredActionType == TriggeredActionType.REVERT_ENCRYPTED_OBJECT);
                    objectTriggeredAction.ActionStatus = TriggeredActionStatus.SUCCESSFUL;
                    await _fileProvider.Update(file.Id, FileUpdateDefinitions.UpdateObjectTriggeredAction(file.ObjectTriggeredActions), cancellationToken).ConfigureAwait(false);

                    sanitizationRemediationAction.ObjectActionState = ObjectActionState.SUCCESSFUL;
                    deepCdrHandlingRemediationAction.ObjectActionState = ObjectActionState.SUCCESSFUL;
                }

            } catch(Exception e)
            {
                Log.Error(e, "Failed to update object remediation actions");
                SetObjectRemediationActionOnFailed(file, e, objectActionType, ObjectActionState.NOT_APPLICABLE);
            }

            // Runs on both the normal and the caught path, so the list is persisted even after a
            // failure.
            await _fileProvider.Update(file.Id, FileUpdateDefinitions.UpdateObjectRemediationActions(file.ObjectRemediationActions), cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds two new entries instead of changing existing ones, so the list can then hold two
        /// entries of a type; First in UpdateObjectRemediationActions still returns the earlier
        /// one.
        /// </summary>
        private static void SetObjectRemediationActionOnFailed(File file, Exception ex, ObjectActionType objectActionType, ObjectActionState state)
        {
	        file.ObjectRemediationActions.Add(new ObjectRemediationAction
	        {
                ObjectActionType = ObjectActionType.DEEP_CDR_SANITIZED_FILE_HANDLING,
                ObjectActionState = state,
		        Exceptions = new List<string> {ex.ToString()}
	        });

	        file.ObjectRemediationActions.Add(new ObjectRemediationAction
	        {
		        ObjectActionType = objectActionType,
		        ObjectActionState = state,
		        Exceptions = new List<string> {ex.ToString()}
	        });
        }
    }
}
