using jalridex.mdcs.models;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Log Service to log to file post action happened
/// </summary>
public interface IFilePostActionLogService
{
    /// <summary>
    /// Log post action applied to file successfully
    /// </summary>
    /// <param name="file"></param>
    /// <param name="storage"></param>
    /// <param name="postAction"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogPostActionAppliedSuccessfully(FileBase file, Storage storage, Scan scan, PostActionType postAction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log fail to apply post action to file
    /// </summary>
    /// <param name="file"></param>
    /// <param name="storage"></param>
    /// <param name="postAction"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogPostActionFailed(jalridex.mdcs.models.File file, Storage storage, Scan scan, PostActionType postAction, CancellationToken cancellationToken = default);
}
