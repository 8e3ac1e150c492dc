/*
 * Turns scan-processing events into audit log entries and hands each one, with the caller's
 * cancellation token, to the PublishAddLogEvent method inherited from LogService. Each public
 * method picks a log factory and an audit level, builds one log object and publishes it, and no
 * state is kept between calls. There are two sets of overloads. One works on FileDto, ScanDto and
 * NewStorage with AuditLogLevel.Information, Warning or Error. The other works on types from the
 * Models alias with Models.AuditLogLevel.Info or Error. The constructor only forwards the event
 * bus factory and tenant provider to the base class.
 */
using jalridex.mdcs.common;
using jalridex.mdss.core.infrastructure;
using jalridex.mdss.eventbus.common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Models = jalridex.mdcs.models;

namespace jalridex.mdcs.logging.client;

public sealed class ProcessLogService : LogService, IProcessLogService
{

    public ProcessLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    {
    }

    public async Task LogFileScanned(FileDto file, ScanDto scan, NewStorage storage, string workflow,
        CancellationToken cancellationToken = default)
    {
        // Success and failure share ObjectScannedLog.CreateLog; only the level differs, with
        // Information here and Error in LogFileScannedFailed.
        var log = ObjectScannedLog.CreateLog(storage, scan, file, workflow, AuditLogLevel.Information);
        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogFileScannedFailed(FileDto file, ScanDto scan, NewStorage storage, string workflow,
       CancellationToken cancellationToken = default)
    {
        var log = ObjectScannedLog.CreateLog(storage, scan, file, workflow, AuditLogLevel.Error);
        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogFileDiscoveryFinishedEvent(FileDto file, ScanDto scan, NewStorage storage,
        CancellationToken cancellationToken = default)
    {
        var log = ObjectDiscoveryFinishedLog.CreateLog(storage, scan, file, AuditLogLevel.Information);

        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogFileDiscoveryFailedEvent(string objectId, string objectPath, string failedReason, ScanDto scan, NewStorage storage, CancellationToken cancellationToken = default)
    {
        // Unlike the finished case, no FileDto is taken, so the object is identified only by its
        // id and path, alongside the failure reason.
        var log = ObjectDiscoveryFailedLog.CreateLog(storage, scan, objectId, objectPath, failedReason, AuditLogLevel.Error);

        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogProcessStatus(NewStorage storage, ScanDto scan,
        ProcessActionType actionType, CancellationToken cancellationToken = default)
    {
        // Stopped is the only action logged as Error. Every other action, including any added later,
        // falls back to Information.
        var auditLogLevel = AuditLogLevel.Information;
        if (actionType == ProcessActionType.Stopped)
        {
            auditLogLevel = AuditLogLevel.Error;
        }

        var log = ProcessLog.CreateLog(storage, scan, actionType, auditLogLevel);
        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogDeletedEmptyFolders(NewStorage storage, ScanDto scan, IEnumerable<string> folderPaths, CancellationToken cancellationToken = default)
    {
        // The whole folderPaths sequence goes into a single log entry and a single publish, not
        // one per folder.
        var log = DeleteEmptyFoldersLog.CreateSuccessfullyDeletedFoldersLog(storage, scan, folderPaths, AuditLogLevel.Information);
        await PublishAddLogEvent(log, cancellationToken);
    }

    public async Task LogFileCancelled(string userId, string userName, FileDto file, CancellationToken cancellationToken)
    {
        // This entry is built here rather than by a log factory. The file's own template is
        // wrapped in the cancellation sentence, so a template X becomes "File X has been
        // cancelled" with the same tokens, stamped with the current UTC time and the given user.
        // Unlike the other methods, cancellationToken has no default here, so callers must pass
        // one.
        TemplateLog logInfo = file.GetLogInfo();
        var log = new LogMessageDto
        {
            LogAuditLogLevel = AuditLogLevel.Information,
            Category = CategoryType.ScanActivities,
            LogTemplate = new LogTemplate() { Template = $"File {logInfo.Template} has been cancelled", Tokens = logInfo.DataObjects },
            LogType = LogType.FileCancelled,
            TimeStamp = System.DateTime.UtcNow,
            UserId = userId,
            UserName = userName
        };
        await PublishAddLogEvent(log, cancellationToken);
    }

    public Task LogFileSkipped(FileDto file, ScanDto scan, NewStorage storage, string reason, CancellationToken cancellationToken = default)
    {
        // Skips are logged at Warning. The task from PublishAddLogEvent is returned directly
        // instead of awaited, as in the expression-bodied overloads below.
        var log = ObjectDiscoverySkippedLog.CreateLog(storage, scan, file.Id, file.Path, reason, AuditLogLevel.Warning);

        return PublishAddLogEvent(log, cancellationToken);
    }

    /// <summary>
    /// The level follows the exception: a null ex gives Info, any other value gives Error, and ex
    /// itself is passed on into the log.
    /// </summary>
    public Task LogProcessStatus(Models.Storage storage, Models.Scan scan, Models.ProcessActionType actionType, System.Exception ex,
        CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.ProcessLog.CreateLog(storage, scan, actionType, ex == null ? Models.AuditLogLevel.Info : Models.AuditLogLevel.Error, ex), cancellationToken);

    public Task LogFileDiscoveredEvent(Models.File file, Models.Scan scan, Models.Storage storage, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.FileDiscoveredLog.CreateLog(storage, scan, file, Models.AuditLogLevel.Info), cancellationToken);

    /// <summary>
    /// Shares FileDiscoveredLog with LogFileDiscoveredEvent; only the Error level marks the
    /// failure.
    /// </summary>
    public Task LogObjectDiscoveredEventFailed(Models.File file, Models.Scan scan, Models.Storage storage, CancellationToken cancellationToken = default) =>
        PublishAddLogEvent(Models.FileDiscoveredLog.CreateLog(storage, scan, file, Models.AuditLogLevel.Error), cancellationToken);
}
