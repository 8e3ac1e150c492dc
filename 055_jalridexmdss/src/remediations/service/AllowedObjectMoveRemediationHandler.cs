/*
 * Decides whether a file that passed scanning should be moved to a configured destination storage
 * and, if so, announces the move on the event bus rather than copying anything itself.
 * CanBeScheduled looks only at the planned actions. CanDoRemediation then runs a chain of checks,
 * and on every rejection it marks the MoveAllowedFile action Skipped and persists the file's
 * action list through the file provider. TriggerRemediation builds the file's name and path in the
 * destination, fetches download information from the source, and publishes one start event
 * carrying the serialized file, scan, storage and move data. Exceptions in that step are recorded
 * on the file as Failed and rethrown wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using jalridex.mdss.eventbus.common;
using Serilog;
using File = jalridex.mdcs.models.File;
namespace jalridex.mdss.remediations.service;

/// <summary>
/// Holds only injected services; all state changes go to the File passed into each call and are
/// written back through _fileProvider.Update.
/// </summary>
internal sealed class AllowedObjectMoveRemediationHandler : RemediationHandler, IAllowedObjectMoveRemediationHandler
{
    private readonly IEventBusService _eventBusService;
    private readonly IObjectIdentityHelper _objectIdentityHelper;
    private readonly IStorageProvider _storageProvider;
    private readonly IFileProvider _fileProvider;
    private readonly IObjectInformationRetriever _objectInformationRetriever;

    public AllowedObjectMoveRemediationHandler(
        IEventBusService eventBusService, 
        IObjectIdentityHelper objectIdentityHelper,
        IStorageProvider storageProvider,
        IFileProvider fileProvider,
        IObjectInformationRetriever objectInformationRetriever)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _objectIdentityHelper = objectIdentityHelper ?? throw new ArgumentNullException(nameof(objectIdentityHelper));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _objectInformationRetriever = objectInformationRetriever ?? throw new ArgumentNullException(nameof(objectInformationRetriever));
    }

    /// <summary>
    /// True when at least one planned action is a Pending MoveAllowedFile. An empty sequence gives
    /// false, and entries in any other state do not count.
    /// </summary>
    public bool CanBeScheduled(IEnumerable<ObjectRemediationAction> plannedRemediations)
    {
        return plannedRemediations.Any(o =>
            o.ObjectActionType == ObjectActionType.MoveAllowedFile && o.ObjectActionState == ObjectActionState.Pending);
    }

    /// <summary>
    /// The identity lookup is the only awaited query among the checks and runs last, so it happens
    /// only for files that are still present, not blocked and not failed in sanitization. Each
    /// rejecting branch calls UpdateRemediationActions before returning false, so a rejected file
    /// ends with a persisted Skipped entry rather than a Pending one.
    /// </summary>
    public async Task<bool> CanDoRemediation(File file, Storage storage, Scan scan,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // Log info is built up front, although only the sanitization and identity branches write
        // it to the log.
        var objectLogInfo = file.GetLogInfo();
        var storageLogInfo = storage.GetLogInfo();
        var scanLogInfo = scan.GetLogInfo();

        if (ObjectIsMovedOrDeleted(file))
        {
            await UpdateRemediationActions(file, cancellationToken).ConfigureAwait(false);
            return false;
        }

        // A blocked file is skipped here without a log entry and left to the blocked-file handler,
        // which accepts only blocked files.
        if (file.IsBlocked(storage))
        {
            await UpdateRemediationActions(file, cancellationToken).ConfigureAwait(false);
            return false;
        }

        if (SanitizationFailed(file, storage))
        {
            Log.Information($"Skipped allowed files remediation for object {objectLogInfo.Template} " +
                            $"from storage {storageLogInfo.Template} and scan {scanLogInfo.Template} because sanitization failed for this object", objectLogInfo.DataObjects
                .Concat(storageLogInfo.DataObjects)
                .Concat(scanLogInfo.DataObjects)
                .ToArray());

            await UpdateRemediationActions(file, cancellationToken).ConfigureAwait(false);
            return false;
        }
        
        // The query keys on path, hash, source storage id, the scan's processing type and
        // last-modified time.
        var objectIdentity = await _objectIdentityHelper
            .Get(new ObjectIdentityQueryData(file.Path, file.Hash, storage.Id, scan.ScanType.GetProcessingType(), file.LastModified), cancellationToken)
            .ConfigureAwait(false);
        
        // The property pattern also matches a null result, so a missing identity is skipped like
        // any non-Scanned type. In that case the null-conditional yields null and the message ends
        // with an empty type, e.g. "because the file was .".
        if(objectIdentity is not { Type: ObjectIdentityType.Scanned })
        {
            
            Log.Information($"Skipped allowed files remediation for object {objectLogInfo.Template} " + 
                $"from storage {storageLogInfo.Template} and scan {scanLogInfo.Template} " +
                $"because the file was {objectIdentity?.Type.GetNiceName()}.",  
                objectLogInfo.DataObjects
                    .Concat(storageLogInfo.DataObjects)
                    .Concat(scanLogInfo.DataObjects)
                    .ToArray());
            await UpdateRemediationActions(file, cancellationToken).ConfigureAwait(false);
            return false;
        }
            
        return true;
    }

    /// <summary>
    /// The cancellation check sits outside the try, so a cancellation before start throws directly
    /// and is not recorded as Failed. Any exception inside the try, from provider calls,
    /// serialization or publishing, reaches the catch.
    /// </summary>
    protected override async Task TriggerRemediation(File file, Storage storage, Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        try
        {
            var objectLogInfo = file.GetLogInfo();
            var storageLogInfo = storage.GetLogInfo();
            var scanLogInfo = scan.GetLogInfo();

            // The destination is a storage id read from the source storage's allowed-file config,
            // not from the file or the scan.
            var destinationStorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId;
            var destinationStorage = await _storageProvider.GetById(destinationStorageId, cancellationToken).ConfigureAwait(false);
            
            var destinationProtocolType = destinationStorage.StorageType.ProtocolType;

            var objectInformationResponse = await _objectInformationRetriever.Retrieve(storage, file, cancellationToken).ConfigureAwait(false);
            // A failed lookup counts as a skip, not a failure: the action is marked Skipped, an
            // error is logged and the method returns without throwing, so the caller sees no
            // exception.
            if (objectInformationResponse.Result != RpcResponse.ResultType.Success)
            {
                await UpdateRemediationActions(file, cancellationToken).ConfigureAwait(false);
            
                Log.Error(exception: new Exception("DownloadObjectInformation of object cannot be retrieved"), $"Cannot apply move allowed objects remediation for object {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template}.", objectLogInfo.DataObjects
                    .Concat(storageLogInfo.DataObjects)
                    .Concat(scanLogInfo.DataObjects)
                    .ToArray());
                return;
            }
            var name = file.Name;
            // The destination path is computed after the name may be swapped for the
            // folder-structure form, so the path keeps the source folders when that is configured.

            if(storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure)
            {
                name = GetObjectNameWithFolderStructure(storage.Source, file.Path);
            }
            var objectPath = GetObjectPathInDestinationStorage(destinationStorage, name);
            // The clone carries the destination name and path and is what the event reports as the
            // new object state. The source path still comes from the original file and is sent
            // separately in the move data.
            var newObjectState = file.CloneToFileBase(name, objectPath);
        
            // The move data pairs the source protocol, download information, serialized source
            // storage and source path, while the protocol argument is the destination's. Each
            // serializer result falls back to an empty string when it returns null.
            await _eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent(
                file.Id,
                JsonParser<FileBase>.Serialize(newObjectState) ?? string.Empty,
                JsonParser<Scan>.Serialize(scan) ?? string.Empty,
                JsonParser<Storage>.Serialize(destinationStorage) ?? string.Empty,
                RemediationActionType.MoveAllowedFile,
                JsonParser<ObjectMoveEventData>.Serialize(CreateObjectMoveEventData(
                    storage.StorageType.ProtocolType,
                    objectInformationResponse.DownloadObjectInformation,
                    JsonParser<Storage>.Serialize(storage) ?? string.Empty,
                    file.Path
                )) ?? string.Empty,
                destinationProtocolType.Convert(),
                0
                ), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The failure replaces the Pending MoveAllowedFile action when one exists; otherwise it
            // is appended as a new entry.
            var pendingAction = file.ObjectRemediationActions.FirstOrDefault(o =>
                o.ObjectActionType == ObjectActionType.MoveAllowedFile && o.ObjectActionState == ObjectActionState.Pending);
            if (pendingAction != null)
            {
                pendingAction.ObjectActionState = ObjectActionState.Failed;
                pendingAction.Exceptions = new List<string> { ex.ToString() };
            }
            else
            {
                file.ObjectRemediationActions.Add(new ObjectRemediationAction
                {
                    ObjectActionType = ObjectActionType.MoveAllowedFile,
                    ObjectActionState = ObjectActionState.Failed,
                    Exceptions = new List<string> { ex.ToString() }
                });
            }
            // The whole action list is written back first. The error is then wrapped, so callers
            // see one exception type whatever failed inside the try.
            await _fileProvider.Update(file.Id, FileUpdateDefinitions.UpdateObjectRemediationActions(file.ObjectRemediationActions), cancellationToken).ConfigureAwait(false);
            throw new RemediationHandlerException($"AllowedObjectMoveRemediationHandler error", ex);
        }
    }
    
    private static ObjectActionType GetObjectActionType()
    {
        return ObjectActionType.MoveAllowedFile;
    }

    /// <summary>
    /// First takes the first MoveAllowedFile entry in any state, so an entry that is already Failed
    /// or Skipped is overwritten too. When there is no such entry, First throws
    /// InvalidOperationException; only then is the error logged and a Skipped entry appended
    /// carrying that exception text. The file's full action list is persisted afterwards in both
    /// cases.
    /// </summary>
    private async Task UpdateRemediationActions(File file, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            file.ObjectRemediationActions.First(o => o.ObjectActionType == GetObjectActionType()).ObjectActionState =
                ObjectActionState.Skipped;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to update object remediation actions");
            file.ObjectRemediationActions.Add(
                new ObjectRemediationAction
                {
                    ObjectActionType = GetObjectActionType(),
                    ObjectActionState = ObjectActionState.Skipped,
                    Exceptions = new List<string> { e.ToString() }
                });
        }

        await _fileProvider.Update(file.Id, 
            FileUpdateDefinitions.UpdateObjectRemediationActions(file.ObjectRemediationActions), cancellationToken).ConfigureAwait(false);
    }
}
