/*
 * Moves a file that passed scanning as allowed into the remediation storage set in the
 * allowed-file config. The file qualifies only if it is not already moved or deleted, is not
 * blocked, did not fail sanitization, and has no CDR mapping. IsPostActionEnabled and
 * CanDoPostAction are the public checks. DoPostAction, the error message, PostActionType and
 * RemediationUpdateDefinition override hooks of the PostActionHandler base class.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using MongoDB.Driver;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using FileExtensions = jalridex.mdcs.models.FileExtensions;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

/// <summary>
/// Joins the handler and validator contracts and adds no members of its own.
/// </summary>
internal interface IAllowedFileMoveRemediationHandler: IPostActionHandler, IPostActionHandlerValidator { }

internal sealed class AllowedFileMoveRemediationHandler : PostActionHandler, IAllowedFileMoveRemediationHandler
{
    private readonly IMoveDeleteRemediationService _remediationService;
    private readonly IPostActionCdrFileMappingHelper _postActionCdrFileMappingHelper;

    public AllowedFileMoveRemediationHandler(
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
    /// Reads only the allowed-file sub-config. Every object along this chain must be non-null or
    /// the call throws.
    /// </summary>
    public bool IsPostActionEnabled(Storage storage)
    {
        return storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.IsEnabled;
    }

    /// <summary>
    /// Checks run in a fixed order and return false at the first one that excludes the file. The
    /// only awaited call, the CDR mapping lookup, comes last.
    /// </summary>
    public async Task<bool> CanDoPostAction(PostActionData postActionData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (FileIsMovedOrDeleted(postActionData))
        {
            return false;
        }

        if (BlockedFileHelper.IsBlocked(postActionData))
        {
            return false;
        }

        // Only this skip and the mapping skip below are logged. The moved or deleted skip and the
        // blocked skip return silently.
        if (SanitizationFailed(postActionData))
        {
            ServiceLogger.Log(LoggerName.MdclnPostActions, $"Skipped allowed files remediation for {postActionData.File.GetLogInfo()} because sanitization failed for this file");
            return false;
        }
        
        // Only the match type is used; the second tuple element is discarded.
        var (matchType, _) = await _postActionCdrFileMappingHelper.GetFileCdrMappingMatch(postActionData.File).ConfigureAwait(false);

        // Any other match type, for example a file that has a sanitized counterpart, falls through
        // to the log line and returns false.
        if (matchType == FileTypeEnum.NoCdrMapping)
        {
            return true;
        }

        ServiceLogger.Log(LoggerName.MdclnPostActions, $"Skipped allowed files remediation for {postActionData.File.GetLogInfo()} because the file {matchType.GetLogInfo()}");

        return false;
    }

    protected override async Task DoPostAction(FileScannedEvent fileScannedEvent, PostActionData postActionData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            // The upload result MoveFile returns is discarded. No CDR mapping update follows,
            // because CanDoPostAction only admits files with no mapping.
            await _remediationService.MoveFile(postActionData.Storage, postActionData.File, postActionData.Storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig, cancellationToken).ConfigureAwait(false);
        }
        catch (MoveFilePostActionException ex)
        {
            throw new PostActionException("Remediation post action failed. Unable to move allowed file.", ex);
        }
        catch(MissingDbRecordException ex)
        {
            throw new PostActionException("Remediation post action failed. Unable to find DB record.", ex);
        }

        // Reached only after MoveFile returns without throwing.
        ServiceLogger.Log(LoggerName.MdclnPostActions, $"Remediation applied to allowed file {postActionData.File.GetLogInfo()}. The file was moved.");
    }

    protected override string GetPostActionExceptionErrorLogMessage(File scannedFile)
    {
        return $"Remediation of file {scannedFile.GetLogInfo()} failed";
    }

    protected override PostActionType PostActionType => PostActionType.AllowedFileRemediation;

    /// <summary>
    /// Sets the flags on the in-memory Remediation object before the update definition is built
    /// from it. Moving the file also clears IsTagged.
    /// </summary>
    protected override UpdateDefinition<File> RemediationUpdateDefinition(PostActionData postActionData)
    {
        postActionData.File.Remediation.IsMoved = true;
        postActionData.File.Remediation.IsTagged = false;
        return FileUpdateDefinitions.ConfigureAllowedRemediationUpdateDefinition(postActionData.File.Remediation);
    }
}
