/*
 * Tags a scanned file in its storage with values taken from the scan event. It reports itself
 * enabled only when the storage's tagging config is switched on and has at least one enabled tag,
 * and it can act only on AwsSdk storages. DoPostAction builds one key/value pair per enabled tag
 * and passes them to the injected IFileTagger. Known tagger exceptions are wrapped in
 * PostActionException for the base handler. Failed-scan events are converted into scanned events
 * and follow the same path.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

internal sealed class FileTaggerHandler : PostActionHandler, IFileTaggerHandler
{
    private readonly IFileTagger _amazonFileTagger;

    public FileTaggerHandler(
        IFileTagger amazonFileTagger,
        IFilePostActionLogService filePostActionLogService,
        IFileProvider fileProvider,
        IPostActionRetryPolicy postActionRetryPolicy)
        : base(filePostActionLogService, fileProvider, postActionRetryPolicy)
    {
        _amazonFileTagger = amazonFileTagger ?? throw new ArgumentNullException(nameof(amazonFileTagger));
    }

    /// <summary>
    /// A missing tagging config counts as disabled. An empty FileTags list also yields false,
    /// because Any finds nothing in it.
    /// </summary>
    public bool IsPostActionEnabled(Storage storage)
    {
        var fileTaggingConfig = storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig;
        if (fileTaggingConfig == null)
        {
            return false;
        }
        
        return fileTaggingConfig.IsTaggingPostActionEnabled &&
               IsAtLeastOneTagEnabled(fileTaggingConfig.FileTags);
    }

    private static bool IsAtLeastOneTagEnabled(IEnumerable<FileTag> fileTags)
    {
        return fileTags.Any(fileTag => fileTag.IsEnabled);
    }

    public Task<bool> CanDoPostAction(PostActionData postActionData, CancellationToken cancellationToken = default)
    {
        return Task.FromResult(postActionData.Storage.StorageType.ProtocolType == StorageProtocolType.AwsSdk);
    }

    protected override async Task DoPostAction(FileScannedEvent fileScannedEvent, PostActionData postActionData, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        var fileTaggingConfig = postActionData.Storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig;
        // The query is lazy: tag values are computed only when the tagger enumerates them inside
        // TagFile. An unknown tag type therefore throws ArgumentOutOfRangeException there, and
        // that exception matches none of the catch filters below.
        var tagData = fileTaggingConfig.FileTags.Where(e => e.IsEnabled).Select(fileTag =>
        {
            // The tag key is the configured custom name, not the tag type.
            var key = fileTag.FileTagKey.CustomName;
            var value = fileTag.FileTagType switch
            {
                FileTagType.MetaDefenderResult => GetCustomProcessingResult(fileScannedEvent.ProcessingResult,
                    fileTaggingConfig.GetFileTag(FileTagType.MetaDefenderResult)?.CustomValues),
                FileTagType.MetaDefenderFileId => fileScannedEvent.FileId,
                FileTagType.MetaDefenderAnalysisTimestamp => fileScannedEvent.Timestamp,
                _ => throw new ArgumentOutOfRangeException(nameof(fileTag.FileTagType))
            };

            return new TagData { Key = key, Value = value };
        });

        try
        {
            await TagFile(postActionData.Storage, postActionData.File, tagData, cancellationToken).ConfigureAwait(false);
        }
        catch (TagLimitReachedException e)
        {
            // Reaching the tag limit is flagged ShouldNotRetry, while the failures wrapped by the
            // next catch leave the flag unset.
            throw new PostActionException("Remediation post action failed. Unable to apply tags to file.", e)
            {
                ShouldNotRetry = true
            };
        }
        catch (Exception e) when (e is MissingDbRecordException or RetrieveFileTagException or ModifyFileTagException)
        {
            throw new PostActionException("Remediation post action failed. Unable to apply tags to file.", e);
        }

        ServiceLogger.Log(LoggerName.PostActionsService, $"File tagged successfully: {postActionData.File.GetLogInfo()}", LogLevel.Info);
    }

    protected override string GetPostActionExceptionErrorLogMessage(File scannedFile)
    {
        return $"Could not tag file {scannedFile.GetLogInfo()}";
    }

    protected override PostActionType PostActionType => PostActionType.FileTagging;

    protected override MongoDB.Driver.UpdateDefinition<File> RemediationUpdateDefinition(PostActionData postActionData)
    {
        // This mutates the in-memory file record, so the remediation passed to the update
        // definition already carries IsTagged = true.
        postActionData.File.Remediation.IsTagged = true;

        return FileUpdateDefinitions.ConfigureFileTaggerRemediationUpdateDefinition(postActionData.File.Remediation);
    }

    private async Task TagFile(Storage storage, File scannedFile, IEnumerable<TagData> fileTags, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        await _amazonFileTagger.AddScanResultTagsToFile(scannedFile, storage, fileTags, cancellationToken)
            .ConfigureAwait(false);
    }
    
    public async Task HandleFailedToScanFileEvent(FailedToScanFileEvent failedToScanFileEvent, PostActionData postActionData, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only the id, the processing result and the timestamp are copied, and these are the only
        // event fields DoPostAction reads for tag values.
        var fileScannedEvent = new FileScannedEvent
        {
            FileId = failedToScanFileEvent.FileId,
            ProcessingResult = failedToScanFileEvent.ProcessingResult,
            Timestamp = failedToScanFileEvent.Timestamp
        };
        
        await HandleFileScannedEvent(fileScannedEvent, postActionData, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Maps a raw processing result to its configured name by an ordinal match on DefaultName. A
    /// blank result gives an empty string, and an unmatched result is returned unchanged. Example:
    /// "Blocked", with a value whose DefaultName is "Blocked" and whose CustomName is "Unsafe",
    /// gives "Unsafe".
    /// </summary>
    private static string GetCustomProcessingResult(string processingResult,
        IEnumerable<FileTagValue> fileTagValues)
    {
        if (processingResult.IsNullOrWhiteSpace())
        {
            return string.Empty;
        }

        var foundFileTagValue = fileTagValues.FirstOrDefault(e => string.Equals(processingResult, e.DefaultName));
        return foundFileTagValue == null ? processingResult : foundFileTagValue.CustomName;
    }
}
