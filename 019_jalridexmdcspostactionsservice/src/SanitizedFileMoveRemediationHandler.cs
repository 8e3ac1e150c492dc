/*
 * Moves the sanitized output of Deep CDR to the storage set in the sanitized-file config. A record
 * qualifies in one of two ways: it is an original file whose Remediation.DeepCdr.SanitizedFile is
 * set and not yet moved, or its CDR mapping marks it as itself the sanitized file. DoPostAction
 * picks which file to move using the same FileHasSanitizedVersion test that
 * RemediationUpdateDefinition uses, moves it, and points its CDR mapping at the destination. The
 * flags are then written on the processed record: HasSanitizedFileBeenMoved for an original, or
 * IsMoved for a sanitized record.
 */
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using MongoDB.Driver;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

/// <summary>
/// Joins the handler and validator contracts without adding members.
/// </summary>
internal interface ISanitizedFileMoveRemediationHandler : IPostActionHandler, IPostActionHandlerValidator { }

internal sealed class SanitizedFileMoveRemediationHandler : PostActionHandler, ISanitizedFileMoveRemediationHandler
{
    private readonly IMoveDeleteRemediationService _remediationService;
    private readonly IPostActionCdrFileMappingHelper _postActionCdrFileMappingHelper;

    public SanitizedFileMoveRemediationHandler(
        IMoveDeleteRemediationService remediationService, 
        IFileProvider fileProvider, 
        IPostActionCdrFileMappingHelper postActionCdrFileMappingHelper,
        IFilePostActionLogService filePostActionLogService,
        IPostActionRetryPolicy postActionRetryPolicy)
    : base(filePostActionLogService, fileProvider, postActionRetryPolicy)
    {
        _remediationService = remediationService ?? throw new ArgumentNullException(nameof(remediationService));
        _postActionCdrFileMappingHelper = postActionCdrFileMappingHelper ?? throw new ArgumentNullException(nameof(postActionCdrFileMappingHelper));
    }

    /// <summary>
    /// Both the Deep CDR post action and this sub-config must be enabled.
    /// </summary>
    public bool IsPostActionEnabled(Storage storage)
    {
        return storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.IsDeepCdrPostActionEnabled && 
               storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.IsEnabled;
    }

    /// <summary>
    /// A pending sanitized version qualifies even if the original was already moved or deleted.
    /// Otherwise a moved or deleted file is skipped, and the remaining files qualify only when the
    /// mapping lookup returns Sanitized. Example: SanitizedFile null, not moved, mapping
    /// NoCdrMapping gives false.
    /// </summary>
    public async Task<bool> CanDoPostAction(PostActionData postActionData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // The second test requires the first to hold, so either way the file qualifies when a
        // sanitized version exists and has not been moved.
        if (FileHasSanitizedVersionWhichWasNotMovedAlready(postActionData) || FileIsMovedOrDeletedButItHasSanitizedVersionWhichWasNotMovedAlready(postActionData))
        {
            return true;
        }

        if (FileIsMovedOrDeleted(postActionData))
        {
            return false;
        }
        
        var (matchType, _) = await _postActionCdrFileMappingHelper.GetFileCdrMappingMatch(postActionData.File).ConfigureAwait(false);

        return matchType == FileTypeEnum.Sanitized;
    }

    protected override async Task DoPostAction(FileScannedEvent fileScannedEvent, PostActionData postActionData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // For an original file, the sanitized copy is taken from it. Otherwise the record itself
        // is treated as the sanitized file.
        var sanitizedFile = FileHasSanitizedVersion(postActionData) ? postActionData.File.GetSanitizedFileFromOriginalFile() : postActionData.File;
        
        try
        {
            var destinationFileUploadResult = await _remediationService.MoveFile(postActionData.Storage, sanitizedFile, postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig, cancellationToken).ConfigureAwait(false);
            
            // The mapping for the moved file is updated with the destination storage id and the
            // upload result.
            await _postActionCdrFileMappingHelper.UpdateFileMappingWithNewStorageDetails(sanitizedFile, postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId, destinationFileUploadResult, cancellationToken).ConfigureAwait(false);
        }
        catch (MoveFilePostActionException ex)
        {
            // The MissingDbRecordException catch also covers a missing destination storage
            // reported by MoveFile.
            throw new PostActionException("Remediation post action failed. Unable to move sanitized file.", ex);
        }
        catch(MissingDbRecordException ex)
        {
            throw new PostActionException("Remediation post action failed. Unable to find DB record.", ex);
        }

        // Logs the file that was actually moved, which may differ from postActionData.File.
        jalridex.mdcs.common.ServiceLogger.Log(jalridex.mdcs.common.LoggerName.MdclnPostActions, $"Remediation applied to sanitized file {sanitizedFile.GetLogInfo()}. The sanitized file was moved.");
    }

    protected override string GetPostActionExceptionErrorLogMessage(File scannedFile)
    {
        return $"Remediation of file {scannedFile.GetLogInfo()} failed";
    }

    protected override PostActionType PostActionType => PostActionType.SanitizedFileRemediation;

    /// <summary>
    /// This must make the same choice as DoPostAction. An original record only gets
    /// HasSanitizedFileBeenMoved, while a record that is itself sanitized gets IsMoved and loses
    /// IsTagged.
    /// </summary>
    protected override UpdateDefinition<File> RemediationUpdateDefinition(PostActionData postActionData)
    {
        var fileHasSanitizedVersion = FileHasSanitizedVersion(postActionData);

        if (fileHasSanitizedVersion)
        {
            postActionData.File.Remediation.DeepCdr.HasSanitizedFileBeenMoved = true;
        }
        else
        {
            postActionData.File.Remediation.IsMoved = true;
            postActionData.File.Remediation.IsTagged = false;
        }
        
        return FileUpdateDefinitions.ConfigureSanitizedRemediationUpdateDefinition(postActionData.File.Remediation, fileHasSanitizedVersion);
    }

    /// <summary>
    /// Used by CanDoPostAction so a sanitized copy is not moved twice.
    /// </summary>
    private static bool FileHasSanitizedVersionWhichWasNotMovedAlready(PostActionData postActionData)
    {
        return FileHasSanitizedVersion(postActionData) && !FileSanitizationWasMoved(postActionData);
    }
        
    private static bool FileIsMovedOrDeletedButItHasSanitizedVersionWhichWasNotMovedAlready(PostActionData postActionData)
    {
        return FileIsMovedOrDeleted(postActionData) && FileHasSanitizedVersionWhichWasNotMovedAlready(postActionData);
    }

    private static bool FileSanitizationWasMoved(PostActionData postActionData)
    {
        return postActionData.File.Remediation.DeepCdr.HasSanitizedFileBeenMoved;
    }
        
    private static bool FileHasSanitizedVersion(PostActionData postActionData)
    {
        // A non-null SanitizedFile marks the record as an original that has a sanitized
        // counterpart.
        return postActionData.File.Remediation.DeepCdr.SanitizedFile is not null;
    }
}
