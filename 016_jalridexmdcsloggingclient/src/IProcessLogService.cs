using jalridex.mdss.core.infrastructure;

namespace jalridex.mdcs.logging.client;

public interface IProcessLogService
{
    /// <summary>
    /// Log the event of skipping a file.
    /// </summary>
    /// <param name="file">
    /// Information about the file being processed.
    /// </param>
    /// <param name="scan">
    /// Information about the scan.
    /// </param>
    /// <param name="storage">
    /// Information about the storage being scanned.
    /// </param>
    /// <param name="reason">
    /// The reason for skipping the file.
    /// </param>
    Task LogFileSkipped(FileDto file, ScanDto scan, NewStorage storage, string reason, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log the event of scanning a file.
    /// </summary>
    /// <param name="file">
    /// Information about the file being processed.
    /// </param>
    /// <param name="scan">
    /// Information about the scan.
    /// </param>
    /// <param name="storage">
    /// Information about the storage being scanned.
    /// </param>
    /// <param name="workflow">
    /// Information about the workflow.
    /// </param>
    Task LogFileScanned(FileDto file, ScanDto scan, NewStorage storage, string workflow, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log the event when failed to scanning a file.
    /// </summary>
    /// <param name="file">
    /// Information about the file being processed.
    /// </param>
    /// <param name="scan">
    /// Information about the scan.
    /// </param>
    /// <param name="storage">
    /// Information about the storage being scanned.
    /// </param>
    /// <param name="workflow">
    /// Information about the workflow.
    /// </param>
    Task LogFileScannedFailed(FileDto file, ScanDto scan, NewStorage storage, string workflow, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log the event of finishing the discovery of a file.
    /// </summary>
    /// <param name="file">
    /// Information about the file being processed.
    /// </param>
    /// <param name="scan">
    /// Information about the scan.
    /// </param>
    /// <param name="storage">
    /// Information about the storage being scanned.
    /// </param>
    Task LogFileDiscoveryFinishedEvent(FileDto file, ScanDto scan, NewStorage storage, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log the event of discovery finished failed.
    /// </summary>
    Task LogFileDiscoveryFailedEvent(string fileId, string filePath, string failedReason, ScanDto scan, NewStorage storage, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log the event of process status.
    /// </summary>
    /// <param name="storage">
    /// Information about the storage being scanned.
    /// </param>
    /// <param name="scan">
    /// Information about the scan.
    /// </param>
    /// <param name="actionType">
    /// Type of the process.
    /// </param>
    Task LogProcessStatus(NewStorage storage, ScanDto scan, ProcessActionType actionType, CancellationToken cancellationToken = default);
    /// <summary>
    /// The token has no default here, so every caller must supply one. It takes the user id and
    /// name as raw strings instead of a user object.
    /// </summary>
    Task LogFileCancelled(string userId, string userName, FileDto file, CancellationToken cancellationToken);

    /// <summary>
    /// Logs the deletion of empty folders caused by quarantine/delete actions.
    /// </summary>
    /// <param name="storage">The storage in which folders were deleted.</param>
    /// <param name="scan">Scan context.</param>
    /// <param name="folderPaths">Deleted folder paths.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    Task LogDeletedEmptyFolders(NewStorage storage, ScanDto scan, IEnumerable<string> folderPaths, CancellationToken cancellationToken = default);

    // The older discovery service logs with jalridex.mdcs.models entries; an exception makes the
    // process entry an Error.
    Task LogProcessStatus(jalridex.mdcs.models.Storage storage, jalridex.mdcs.models.Scan scan, jalridex.mdcs.models.ProcessActionType actionType, Exception ex, CancellationToken cancellationToken = default);
    Task LogFileDiscoveredEvent(jalridex.mdcs.models.File file, jalridex.mdcs.models.Scan scan, jalridex.mdcs.models.Storage storage, CancellationToken cancellationToken = default);
    Task LogObjectDiscoveredEventFailed(jalridex.mdcs.models.File file, jalridex.mdcs.models.Scan scan, jalridex.mdcs.models.Storage storage, CancellationToken cancellationToken = default);
}
