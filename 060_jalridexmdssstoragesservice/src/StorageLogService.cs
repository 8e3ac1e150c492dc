/*
 * Publishes audit log entries for storage add, update and remove operations. Each method builds a
 * StorageLog at Info level with its action and the acting user, then awaits the inherited
 * PublishAddLogEvent, passing the caller's cancellation token through.
 */
using System.Diagnostics.CodeAnalysis;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdss.storages.service;

[ExcludeFromCodeCoverage(Justification = "We do not have unit tests for Logs")]
public sealed class StorageLogService : mdcs.logging.client.LogService, IStorageLogService
{

    /// <summary>
    /// Initializes a new instance of the <see cref="StorageLogService"/> class.
    /// </summary>
    /// <param name="eventBusFactory">The event bus factory.</param>
    /// <param name="eventBusTenantProvider">The event bus tenant provider.</param>
    public StorageLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider) {}

    public async Task LogAddStorage(NewStorage storage, UserInfo user, CancellationToken cancellationToken = default)
    {
        // Awaiting here means any failure or cancellation from publishing reaches the caller of
        // LogAddStorage.
        await PublishAddLogEvent(StorageLog.CreateLog(storage, StorageLogAction.Add, user, AuditLogLevel.Info), cancellationToken);
    }

    public async Task LogUpdateStorage(NewStorage storage, UserInfo user, CancellationToken cancellationToken = default)
    {
        // Updates take the same NewStorage shape as additions; only the action value tells the two
        // log entries apart.
        await PublishAddLogEvent(StorageLog.CreateLog(storage, StorageLogAction.Update, user, AuditLogLevel.Info), cancellationToken);
    }
    
    public async Task LogRemoveStorage(NewStorage storage, UserInfo user, CancellationToken cancellationToken = default)
    {
        // Removal is recorded under StorageLogAction.Delete, so anything reading these logs should
        // look for Delete rather than Remove.
        await PublishAddLogEvent(StorageLog.CreateLog(storage, StorageLogAction.Delete, user, AuditLogLevel.Info), cancellationToken);
    }
}
