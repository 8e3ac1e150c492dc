using jalridex.mdss.eventbus.common;

using jalridex.mdcs.models;

using static jalridex.mdcs.models.PostActionLog;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// File Post Action Log Service (Log events related to performed Post Action on file)
/// </summary>
public sealed class FilePostActionLogService : LogService, IFilePostActionLogService
{
    /// <summary>
    /// Success and failure share one CreateLog call and differ only in the audit level passed.
    /// </summary>
    public FilePostActionLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    {
    }

    /// <summary>
    /// Log successfully applied post action on file
    /// </summary>
    /// <param name="file"></param>
    /// <param name="storage"></param>
    /// <param name="postAction"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogPostActionAppliedSuccessfully(FileBase file, Storage storage, Scan scan, PostActionType postAction, CancellationToken cancellationToken = default)
    {
        // A successful post action is always recorded at INFO.
        PostActionLog postActionLogInfo = CreateLog(file, storage, scan, postAction, AuditLogLevel.Info);
        await PublishAddLogEvent(postActionLogInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Log failed post action on file
    /// </summary>
    /// <param name="file"></param>
    /// <param name="storage"></param>
    /// <param name="postAction"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogPostActionFailed(jalridex.mdcs.models.File file, Storage storage, Scan scan, PostActionType postAction, CancellationToken cancellationToken = default)
    {
        // A failed post action is always recorded at ERROR, with the same fields as the success
        // log.
        PostActionLog postActionLogInfo = CreateLog(file, storage, scan, postAction, AuditLogLevel.Error);
        await PublishAddLogEvent(postActionLogInfo, cancellationToken).ConfigureAwait(false);
    }
}
