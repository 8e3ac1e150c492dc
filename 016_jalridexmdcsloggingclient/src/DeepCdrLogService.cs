using jalridex.mdss.eventbus.common;

using jalridex.mdcs.models;

using static jalridex.mdcs.models.DeepCdrLog;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// Deep Cdr Log Service (Log events related to DeepCDR)
/// </summary>
public sealed class DeepCdrLogService : LogService, IDeepCdrLogService
{
    /// <summary>
    /// Only one event is logged here, and the caller supplies the exact DeepCdr action.
    /// </summary>
    public DeepCdrLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    {
    }

    /// <summary>
    /// Log revert encrypted file event
    /// </summary>
    /// <param name="filePath"></param>
    /// <param name="user"></param>
    /// <param name="isSuccess"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogRevertEncryptedFile(string filePath, User user, bool isSuccess, DeepCdrLogAction deepCdrLogAction, CancellationToken cancellationToken = default)
    {
        // The level comes only from isSuccess: true gives INFO, false gives ERROR, and no other
        // level can be produced here.
        DeepCdrLog deepCdrLogInfo = CreateLog(filePath, deepCdrLogAction, user, isSuccess ? AuditLogLevel.Info : AuditLogLevel.Error);
        await PublishAddLogEvent(deepCdrLogInfo, cancellationToken).ConfigureAwait(false);
    }
}
