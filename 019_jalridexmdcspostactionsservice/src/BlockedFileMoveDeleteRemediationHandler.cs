/*
 * Remediates a blocked file in one of two ways, chosen by the BlockedFileHandlingType in the
 * storage config. Delete removes the file and then its CDR mapping. Move sends the file to the
 * remediation storage and points its mapping at the new location. DoPostAction,
 * RemediationUpdateDefinition and the log text all read the same handling type through
 * GetBlockedFileHandlingType or the same config path, so the performed action and the recorded
 * flags stay in step.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using MongoDB.Driver;
using jalridex.mdcs.file.operations;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using FileExtensions = jalridex.mdcs.models.FileExtensions;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

/// <summary>
/// Joins the handler and validator contracts without adding members.
/// </summary>
internal interface IBlockedFileMoveDeleteRemediationHandler: IPostActionHandler, IPostActionHandlerValidator { }

internal sealed class BlockedFileMoveDeleteRemediationHandler : PostActionHandler, IBlockedFileMoveDeleteRemediationHandler
{
    private readonly IMoveDeleteRemediationService _remediationService;
    private readonly IPostActionCdrFileMappingHelper _postActionCdrFileMappingHelper;

    public BlockedFileMoveDeleteRemediationHandler(IMoveDeleteRemediationService remediationService, IFileProvider fileProvider, IPostActionCdrFileMappingHelper postActionCdrFileMappingHelper, IFilePostActionLogService filePostActionLogService, IPostActionRetryPolicy postActionRetryPolicy)
        : base(filePostActionLogService, fileProvider, postActionRetryPolicy)
    {
        _remediationService = remediationService ?? throw new ArgumentNullException(nameof(remediationService));
        _postActionCdrFileMappingHelper = postActionCdrFileMappingHelper ?? throw new ArgumentNullException(nameof(postActionCdrFileMappingHelper));
    }

    public bool IsPostActionEnabled(Storage storage)
    {
        return storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.IsEnabled;
    }

    /// <summary>
    /// Synchronous: both conditions are evaluated before they are combined, and the result is
    /// wrapped in a completed task. Example: a blocked file already moved gives false &amp;&amp;
    /// true = false.
    /// </summary>
    public Task<bool> CanDoPostAction(PostActionData postActionData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var fileIsNotMovedOrDeleted = !FileIsMovedOrDeleted(postActionData);
        var fileIsBlocked = BlockedFileHelper.IsBlocked(postActionData);

        return Task.FromResult(fileIsNotMovedOrDeleted && fileIsBlocked);
    }

    protected override async Task DoPostAction(FileScannedEvent fileScannedEvent, PostActionData postActionData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // Only Delete and Move are handled. Any other value throws
            // ArgumentOutOfRangeException, which none of the catch blocks below wraps.
            switch (postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType)
            {
                case MoveDeleteRemediationHandlingType.Delete:
                    
                    await _remediationService.DeleteFile(postActionData.Storage, postActionData.File, cancellationToken).ConfigureAwait(false);
                    // The mapping is removed only after the delete succeeds. If DeleteFile throws,
                    // the mapping stays in place.
                    await _postActionCdrFileMappingHelper.RemoveFileMapping(postActionData.File, cancellationToken).ConfigureAwait(false);
                    
                    break;
                case MoveDeleteRemediationHandlingType.Move:
                    
                    // The upload result carries the moved file's new details. Together with the
                    // destination storage id, it lets the mapping follow the file.
                    var destinationFileUploadResult = await _remediationService.MoveFile(postActionData.Storage, postActionData.File, postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig, cancellationToken).ConfigureAwait(false);
                    await _postActionCdrFileMappingHelper.UpdateFileMappingWithNewStorageDetails(postActionData.File, GetDestinationStorageId(postActionData), destinationFileUploadResult, cancellationToken).ConfigureAwait(false);
                    
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        catch (DeleteFilePostActionException ex)
        {
            throw new PostActionException("Remediation post action failed. Unable to delete blocked file.", ex);
        }
        catch (MoveFilePostActionException ex)
        {
            throw new PostActionException("Remediation post action failed. Unable to move blocked file.", ex);
        }
        catch(MissingDbRecordException ex)
        {
            throw new PostActionException("Remediation post action failed. Unable to find DB record.", ex);
        }

        // Logs the raw Path rather than GetLogInfo. The verb comes from the handling type read
        // again from config.
        ServiceLogger.Log(LoggerName.MdclnPostActions, $"Remediation applied to blocked file {postActionData.File.Path}. The original file was {GetText(GetBlockedFileHandlingType(postActionData))}."); 
    }

    private static MoveDeleteRemediationHandlingType GetBlockedFileHandlingType(PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType;
    }

    private static string GetDestinationStorageId(PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId;
    }

    protected override string GetPostActionExceptionErrorLogMessage(File scannedFile)
    {
        return $"Remediation of file {scannedFile.GetLogInfo()} failed";
    }

    protected override PostActionType PostActionType => PostActionType.BlockedFileRemediation;

    /// <summary>
    /// Delete sets only IsDeleted. Move sets IsMoved and clears IsTagged. The handling type is
    /// passed on so the update definition can pick the fields that match.
    /// </summary>
    protected override UpdateDefinition<File> RemediationUpdateDefinition(PostActionData postActionData)
    {
        var handlingType = GetBlockedFileHandlingType(postActionData);

        switch (handlingType)
        {
            case MoveDeleteRemediationHandlingType.Delete:
                postActionData.File.Remediation.IsDeleted = true;
                break;
            
            case MoveDeleteRemediationHandlingType.Move:
                postActionData.File.Remediation.IsMoved = true;
                postActionData.File.Remediation.IsTagged = false;
                break;
            
            default:
                // Same guard as in DoPostAction, for a handling type other than Delete or Move.
                throw new ArgumentOutOfRangeException();
        }
        
        return FileUpdateDefinitions.ConfigureBlockedRemediationUpdateDefinition(postActionData.File.Remediation, handlingType);
    }
    
    /// <summary>
    /// Turns the handling type into the past-tense verb used in the success log, for example Move
    /// gives "moved".
    /// </summary>
    private static string GetText(MoveDeleteRemediationHandlingType type)
    {
        return type switch
        {
            MoveDeleteRemediationHandlingType.Delete => "deleted",
            MoveDeleteRemediationHandlingType.Move => "moved",
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };
    }
}
