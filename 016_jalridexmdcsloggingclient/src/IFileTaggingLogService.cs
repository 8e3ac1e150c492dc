using jalridex.mdcs.models;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// File tagging Log Service (For Storage)
/// </summary>
public interface IFileTaggingLogService
{
    /// <summary>
    /// Log successful enable disable event
    /// </summary>
    /// <param name="fileTaggingConfig"></param>
    /// <param name="user"></param>
    /// <param name="storage"></param>
    /// <param name="action"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogSuccessfulEnableDisable(FileTaggingConfig fileTaggingConfig, User user, Storage storage, FileTaggingLog.FileTaggingAction action, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log successful enable/disable, set item, update event
    /// </summary>
    /// <param name="fileTaggingConfig"></param>
    /// <param name="user"></param>
    /// <param name="storage"></param>
    /// <param name="action"></param>
    /// <param name="fileTagType"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogSuccessfulTagUpdate(FileTaggingConfig fileTaggingConfig, User user, Storage storage, FileTaggingLog.FileTaggingAction action, FileTagType fileTagType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Log failed update event
    /// </summary>
    /// <param name="fileTaggingConfig"></param>
    /// <param name="user"></param>
    /// <param name="storage">leave null if update from core (service is not enabled)</param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task LogFailedUpdate(FileTaggingConfig fileTaggingConfig, User user, Storage storage, FileTaggingLog.UpdateScanConfigLogResult result, CancellationToken cancellationToken = default);
}
