/*
 * Records encryption key generation as three entries, Started, Completed and Failed, all of type
 * KeyGeneration. It also records a Completed entry when a request is cancelled while encryption is
 * in progress. Each method builds an EncryptionLog and awaits the inherited PublishAddLogEvent.
 */
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.logging.client;

public sealed class EncryptionLogService(
    IEventBusFactory eventBusFactory,
    IEventBusTenantProvider eventBusTenantProvider) : LogService(eventBusFactory, eventBusTenantProvider ), IEncryptionLogService
{
    public async Task LogKeyGenerationCompleted(UserDto user, CancellationToken cancellationToken = default)
    {
        // Key generation entries pass null as the last argument. Only the cancellation entry
        // further down supplies text there.
        var log = EncryptionLog.CreateLog(
            EncryptionLogType.KeyGeneration,
            EncryptionLogAction.Completed,
            user, AuditLogLevel.Info,
            null);

        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogKeyGenerationFailed(UserDto user, CancellationToken cancellationToken = default)
    {
        // This is the only entry in the file that uses Error; Started and Completed stay at Info.
        var log = EncryptionLog.CreateLog(
            EncryptionLogType.KeyGeneration,
            EncryptionLogAction.Failed,
            user, AuditLogLevel.Error,
            null);

        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogKeyGenerationStarted(UserDto user, CancellationToken cancellationToken = default)
    {
        // Started is logged as its own entry, so a generation that began but never finished shows
        // as a Started entry with no matching Completed or Failed entry.
        var log = EncryptionLog.CreateLog(
            EncryptionLogType.KeyGeneration,
            EncryptionLogAction.Started,
            user, AuditLogLevel.Info,
            null);

        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogRequestCancelledEncryptionInProgress(UserDto user, string request, CancellationToken cancellationToken = default)
    {
        // The request string goes to CreateLog unchanged as the last argument. The action is
        // Completed and the level Info, with no separate failure form.
        var log = EncryptionLog.CreateLog(
            EncryptionLogType.RequestCancelledEncryptionInProgress,
            EncryptionLogAction.Completed,
            user, AuditLogLevel.Info,
            request);

        await PublishAddLogEvent(log, cancellationToken);
    }
}
