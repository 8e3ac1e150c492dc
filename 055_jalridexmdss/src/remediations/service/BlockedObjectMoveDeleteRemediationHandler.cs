/*
 * Handles files that scanning marked as blocked, either deleting them or moving them to another
 * storage according to the source storage's blocked-file config. CanBeScheduled and
 * CanDoRemediation gate the work, and every rejection marks the matching action Skipped and
 * persists the action list. TriggerRemediation publishes one start event on the event bus. A
 * delete event carries the file and its own storage; a move event carries a renamed clone and the
 * destination storage. The action type recorded on skip and on failure is re-derived from the
 * current config through GetObjectActionType, not taken from the planned action.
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
/// Holds only injected services; the File passed to each call is mutated and then persisted through
/// _fileProvider.
/// </summary>
internal sealed class BlockedObjectMoveDeleteRemediationHandler : RemediationHandler, IBlockedObjectMoveDeleteRemediationHandler
{
    private readonly IEventBusService _eventBusService;
    private readonly IStorageProvider _storageProvider;
    private readonly IFileProvider _fileProvider;
    private readonly IObjectInformationRetriever _objectInformationRetriever;
    
    public BlockedObjectMoveDeleteRemediationHandler(
        IEventBusService eventBusService, 
        IStorageProvider storageProvider, 
        IFileProvider fileProvider,
        IObjectInformationRetriever objectInformationRetriever)
    {
        _eventBusService = eventBusService ?? throw new ArgumentNullException(nameof(eventBusService));
        _storageProvider = storageProvider ?? throw new ArgumentNullException(nameof(storageProvider));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _objectInformationRetriever = objectInformationRetriever ?? throw new ArgumentNullException(nameof(objectInformationRetriever));
    }

    /// <summary>
    /// Either planned type counts. A Pending MoveBlockedFile schedules the handler even if the
    /// config now says Delete, because the operation actually run is chosen later from the config.
    /// </summary>
    public bool CanBeScheduled(IEnumerable<ObjectRemediationAction> plannedRemediations)
    {
        return plannedRemediations.Any(o =>
            (o.ObjectActionType is ObjectActionType.MoveBlockedFile or ObjectActionType.DeleteBlockedFile) && 
            o.ObjectActionState == ObjectActionState.Pending);
    }

    /// <summary>
    /// The inverse of the allowed-file gate: it proceeds only for a file that is still present and
    /// blocked for this storage. Both checks are evaluated before branching, and there is no
    /// identity or sanitization check here.
    /// </summary>
    public async Task<bool> CanDoRemediation(File file, Storage storage, Scan scan,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        
        var isMovedOrDeleted = ObjectIsMovedOrDeleted(file);
        var isBlocked = file.IsBlocked(storage);

        // Example: a file that is neither moved nor blocked gives isMovedOrDeleted false and
        // isBlocked false. The condition is then true, so the action is skipped.
        if (isMovedOrDeleted || !isBlocked)
        {
            await UpdateRemediationActions(file, storage, cancellationToken).ConfigureAwait(false);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Cancellation is checked before the try, so it is not recorded as Failed. Any exception
    /// inside the try reaches the catch, including the default case's ArgumentOutOfRangeException.
    /// </summary>
    protected override async Task TriggerRemediation(File file, Storage storage, Scan scan, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            var blockedFileRemediationConfig = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig;
            switch (blockedFileRemediationConfig.BlockedFileHandlingType)
            {
                // Delete needs no destination: the event carries the unchanged file, the source
                // storage as the target, empty move data and the source protocol.
                case MoveDeleteRemediationHandlingType.Delete:
                    await _eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent(
                        file.Id,
                        JsonParser<FileBase>.Serialize(file) ?? string.Empty,
                        JsonParser<Scan>.Serialize(scan) ?? string.Empty, 
                        JsonParser<Storage>.Serialize(storage) ?? string.Empty,
                        RemediationActionType.DeleteBlockedFile,
                        string.Empty,
                        storage.StorageType.ProtocolType.Convert(),
                        0
                        ), 
                        cancellationToken).ConfigureAwait(false);
                    break;
                case MoveDeleteRemediationHandlingType.Move:
                    var destinationStorageId = blockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId;
                    var destinationStorage = await _storageProvider.GetById(destinationStorageId, cancellationToken).ConfigureAwait(false);
                    // An unknown destination storage id is a skip, not a failure: the action is
                    // marked Skipped and nothing is published or thrown.
                    if (destinationStorage == null)
                    {
                        await UpdateRemediationActions(file, storage, cancellationToken).ConfigureAwait(false);
                        return;
                    }

                    var destinationProtocolType = destinationStorage.StorageType.ProtocolType;

                    var objectInformationResponse = await _objectInformationRetriever.Retrieve(storage, file, cancellationToken).ConfigureAwait(false);
                    // As in the allowed-file move, a failed download-information lookup skips the
                    // action, logs an error and returns without throwing.
                    if (objectInformationResponse.Result != RpcResponse.ResultType.Success)
                    {
                        await UpdateRemediationActions(file, storage, cancellationToken).ConfigureAwait(false);
                        var objectLogInfo = file.GetLogInfo();
                        var storageLogInfo = storage.GetLogInfo();
                        var scanLogInfo = scan.GetLogInfo();
                    
                        Log.Error(exception: new Exception("DownloadObjectInformation of object cannot be retrieved"), $"Cannot apply move blocked objects remediation for object {objectLogInfo.Template} from storage {storageLogInfo.Template} and scan {scanLogInfo.Template}.", objectLogInfo.DataObjects
                            .Concat(storageLogInfo.DataObjects)
                            .Concat(scanLogInfo.DataObjects)
                            .ToArray());
                        return;
                    }

                    var name = file.Name;
                    // The path is taken after any folder-structure rename, the same as in the
                    // allowed-file move.

                    if(storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure)
                    {
                        name = GetObjectNameWithFolderStructure(storage.Source, file.Path);
                    }
                    var objectPath = GetObjectPathInDestinationStorage(destinationStorage, name);
                   
                    var newObjectState = file.CloneToFileBase(name, objectPath);
                    // Unlike the delete event, the target storage here is the destination. The
                    // move data carries the source protocol, download information, serialized
                    // source storage and source path.
                    await _eventBusService.PublishRemediationActionStartEvent(new RemediationActionStartEvent(
                        file.Id,
                        JsonParser<FileBase>.Serialize(newObjectState) ?? string.Empty,
                        JsonParser<Scan>.Serialize(scan) ?? string.Empty, 
                        JsonParser<Storage>.Serialize(destinationStorage) ?? string.Empty,
                        RemediationActionType.MoveBlockedFile,
                        JsonParser<ObjectMoveEventData>.Serialize(CreateObjectMoveEventData(
                            storage.StorageType.ProtocolType,
                            objectInformationResponse.DownloadObjectInformation,
                            JsonParser<Storage>.Serialize(storage) ?? string.Empty,
                            file.Path
                        )) ?? string.Empty,
                        destinationProtocolType.Convert(),
                        0
                        ), cancellationToken).ConfigureAwait(false);
                    break;
                default:
                    // When this throws, the catch calls GetObjectActionType with the same config,
                    // which throws ArgumentOutOfRangeException again. That exception leaves the
                    // method unwrapped, and nothing is persisted.
                    throw new ArgumentOutOfRangeException(nameof(blockedFileRemediationConfig.BlockedFileHandlingType));
            }
        }
        catch (Exception ex)
        {
            // The recorded action type follows the current config. If the config changed after
            // scheduling, this may not match the planned action's type. The failure replaces the
            // Pending action of that type when one exists; otherwise it is appended.
            var actionType = GetObjectActionType(storage);
            var pendingAction = file.ObjectRemediationActions.FirstOrDefault(o =>
                o.ObjectActionType == actionType && o.ObjectActionState == ObjectActionState.Pending);
            if (pendingAction != null)
            {
                pendingAction.ObjectActionState = ObjectActionState.Failed;
                pendingAction.Exceptions = new List<string> { ex.ToString() };
            }
            else
            {
                file.ObjectRemediationActions.Add(new ObjectRemediationAction
                {
                    ObjectActionType = actionType,
                    ObjectActionState = ObjectActionState.Failed,
                    Exceptions = new List<string> { ex.ToString() }
                });
            }
            // The list is persisted before wrapping, so the Failed state is saved even though the
            // caller receives RemediationHandlerException.
            await _fileProvider.Update(file.Id, FileUpdateDefinitions.UpdateObjectRemediationActions(file.ObjectRemediationActions), cancellationToken).ConfigureAwait(false);
            throw new RemediationHandlerException($"BlockedObjectMoveDeleteRemediationHandler error", ex);
        }
    }

    /// <summary>
    /// Maps the current handling type to the action type recorded on the file: Delete to
    /// DeleteBlockedFile and Move to MoveBlockedFile. Any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static ObjectActionType GetObjectActionType(Storage storage)
    {
        return storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType switch
        {
            MoveDeleteRemediationHandlingType.Delete => ObjectActionType.DeleteBlockedFile,
            MoveDeleteRemediationHandlingType.Move => ObjectActionType.MoveBlockedFile,
            _ => throw new ArgumentOutOfRangeException()
        };
    }

    /// <summary>
    /// First overwrites the first entry of the configured type whatever its state. With a known
    /// type, a missing entry makes First throw InvalidOperationException, and a Skipped entry
    /// carrying that exception text is appended instead. With an unrecognized handling type, the
    /// catch's own call to GetObjectActionType throws, so the exception escapes before anything is
    /// persisted. Otherwise the full list is saved afterwards.
    /// </summary>
    private async Task UpdateRemediationActions(File file, Storage storage, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            file.ObjectRemediationActions.First(o => o.ObjectActionType == GetObjectActionType(storage)).ObjectActionState =
                ObjectActionState.Skipped;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to update object remediation actions");
            file.ObjectRemediationActions.Add(
                new ObjectRemediationAction
                {
                    ObjectActionType = GetObjectActionType(storage),
                    ObjectActionState = ObjectActionState.Skipped,
                    Exceptions = new List<string> { e.ToString() }
                });
        }

        await _fileProvider.Update(file.Id, FileUpdateDefinitions.UpdateObjectRemediationActions(file.ObjectRemediationActions), cancellationToken).ConfigureAwait(false);
    }
}
