using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;

using static jalridex.mdcs.models.CorePoolLog;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Service tool for logging CorePool stuff
/// </summary>
public sealed class CorePoolLogService : LogService, ICorePoolLogService
{
    /// <summary>
    /// Each service only builds a log entry with the model's static CreateLog and hands it to the
    /// base PublishAddLogEvent, so the event bus factory is passed straight through to LogService.
    /// </summary>
    public CorePoolLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    {
    }

    /// <summary>
    /// Log add core pool
    /// </summary>
    /// <param name="corePool"></param>
    /// <param name="user"></param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogAddCorePool(CorePool corePool, User user, CorePoolLogResult result, CancellationToken cancellationToken = default)
    {
        // The action is fixed here, so the caller chooses only the result; a failed add is still
        // logged as an add.
        CorePoolLog corePoolLogInfo = CreateLog(corePool, CorePoolLogAction.Add, user, result);
        await PublishAddLogEvent(corePoolLogInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Log update core pool info
    /// </summary>
    /// <param name="corePool"></param>
    /// <param name="user"></param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogUpdateCorePool(CorePool corePool, User user, CorePoolLogResult result, CancellationToken cancellationToken = default)
    {
        // Same shape as the add log, differing only in the UpdateCorePool action.
        CorePoolLog corePoolLogInfo = CreateLog(corePool, CorePoolLogAction.Update, user, result);
        await PublishAddLogEvent(corePoolLogInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Log remove core pool info
    /// </summary>
    /// <param name="corePool"></param>
    /// <param name="user"></param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogRemoveCorePool(CorePool corePool, User user, CorePoolLogResult result, CancellationToken cancellationToken = default)
    {
        // Same shape as the add log, differing only in the RemoveCorePool action.
        CorePoolLog corePoolLogInfo = CreateLog(corePool, CorePoolLogAction.Delete, user, result);
        await PublishAddLogEvent(corePoolLogInfo, cancellationToken).ConfigureAwait(false);
    }
}
