/*
 * Provides the shared flow for one post action on a scanned file; subclasses supply the action
 * itself and its database update. HandleFileScannedEvent runs the subclass's DoPostAction inside a
 * retry policy. On success it logs the success and writes the subclass's remediation update. On a
 * PostActionException or cancellation it logs the failure and saves the file's accumulated
 * post-action failure list. Any other exception propagates to the caller without being logged or
 * saved.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.eventbus;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using MongoDB.Driver;
using Polly;

using File = jalridex.mdcs.models.File;

namespace jalridex.mdcs.post.actions.service;

internal abstract class PostActionHandler
{
    private readonly IFilePostActionLogService _filePostActionLogService;
    private readonly IFileProvider _fileProvider;
    private readonly IPostActionRetryPolicy _postActionRetryPolicy;

    /// <summary>
    /// Called once per retry attempt, with the token the retry policy passes in. A
    /// PostActionException thrown here counts as a recorded failure.
    /// </summary>
    protected abstract Task DoPostAction(FileScannedEvent fileScannedEvent, PostActionData postActionData,
        CancellationToken cancellationToken);

    protected abstract PostActionType PostActionType { get; }

    protected abstract string GetPostActionExceptionErrorLogMessage(File scannedFile);
    /// <summary>
    /// Applied to the file document only after DoPostAction has succeeded.
    /// </summary>
    protected abstract UpdateDefinition<File> RemediationUpdateDefinition(PostActionData postActionData);

    protected PostActionHandler(IFilePostActionLogService filePostActionLogService,
        IFileProvider fileProvider,
        IPostActionRetryPolicy postActionRetryPolicy)
    {
        _filePostActionLogService = filePostActionLogService ?? throw new ArgumentNullException(nameof(filePostActionLogService));
        _fileProvider = fileProvider ?? throw new ArgumentNullException(nameof(fileProvider));
        _postActionRetryPolicy = postActionRetryPolicy ?? throw new ArgumentNullException(nameof(postActionRetryPolicy));
    }

    public async Task HandleFileScannedEvent(
        FileScannedEvent fileScannedEvent,
        PostActionData postActionData,
        CancellationToken cancellationToken = default)
    {
        // A false result covers both a caught PostActionException and a cancellation.
        if (!await ExecutePostAction(fileScannedEvent, postActionData, cancellationToken)
                .ConfigureAwait(false))
        {
            await _filePostActionLogService.LogPostActionFailed(
                    postActionData  .File,
                    postActionData.Storage,
                    postActionData.Scan,
                    PostActionType,
                    cancellationToken)
                .ConfigureAwait(false);

            // Writes the in-memory failure list, which ExecutePostAction has just appended to,
            // back to the file document. After a cancellation nothing is appended, so the list is
            // saved as it already was.
            await _fileProvider.Update(
               postActionData.File.Id,
               FileUpdateDefinitions.SetPostActionFailedInfo(postActionData.File.Remediation.PostActionFailedInformation),
               cancellationToken)
                .ConfigureAwait(false);

            return;
        }

        await _filePostActionLogService.LogPostActionAppliedSuccessfully(
                postActionData.File,
                postActionData.Storage,
                postActionData.Scan,
                PostActionType,
                cancellationToken)
            .ConfigureAwait(false);

        // Runs after the success log, so a failure in this update leaves the success already
        // logged.
        await UpdateFileRemediation(postActionData, cancellationToken)
            .ConfigureAwait(false);
    }

    private async Task<bool> ExecutePostAction(FileScannedEvent fileScannedEvent, PostActionData postActionData, CancellationToken cancellationToken)
    {
        try
        {
            // A new policy is built on every call. The context passes the file and action type to
            // the policy.
            await _postActionRetryPolicy.CreateRetryPolicy()
                .ExecuteAsync(async (_, token) =>
                {
                    await DoPostAction(fileScannedEvent, postActionData, token)
                        .ConfigureAwait(false);
                }, new PostActionRetryContext
                {
                    File = postActionData.File,
                    PostActionType = PostActionType
                }, cancellationToken)
                .ConfigureAwait(false);

            return true;
        }
        catch (Exception e) when (e is PostActionException or OperationCanceledException)
        {

            // Cancellation is reported as a failure but adds no failure entry and writes no
            // exception log.
            if (e is OperationCanceledException)
            {
                return false;
            }

            // Adds the failure to the in-memory file object only; HandleFileScannedEvent persists
            // it afterwards.
            postActionData.File.Remediation.PostActionFailedInformation.Add(new PostActionFailedInformation
            {
                PostActionType = PostActionType,
                Exception = e.ToString()
            });

            // Logged at Information level, using the subclass's message for this file.
            ServiceLogger.LogException(
                LoggerName.ExceptionLogger,
                GetPostActionExceptionErrorLogMessage(postActionData.File),
                e,
                LogLevel.Information);

            return false;
        }
    }

    private async Task UpdateFileRemediation(
        PostActionData postActionData,
        CancellationToken cancellationToken)
    {
        await _fileProvider.Update(
                postActionData.File.Id,
                RemediationUpdateDefinition(postActionData),
                cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// True only when the deep CDR post action is enabled in the storage's scan configuration and
    /// the scan result reports that sanitization failed.
    /// </summary>
    protected static bool SanitizationFailed(PostActionData postActionData)
    {
        return postActionData.Storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig.IsDeepCdrPostActionEnabled &&
               postActionData.File.ScanResult.IsSanitizationFailed();
    }

    /// <summary>
    /// True when the file's remediation already marks it as moved or as deleted.
    /// </summary>
    protected static bool FileIsMovedOrDeleted(PostActionData postActionData)
    {
        return postActionData.File.Remediation.IsMoved || postActionData.File.Remediation.IsDeleted;
    }
}
