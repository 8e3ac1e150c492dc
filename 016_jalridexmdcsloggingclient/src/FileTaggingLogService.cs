using jalridex.mdss.eventbus.common;
using jalridex.mdcs.models;

using static jalridex.mdcs.models.FileTaggingLog;

namespace jalridex.mdcs.logging.client;

/// <summary>
/// File tagging Log Service
/// </summary>
public sealed class FileTaggingLogService : LogService, IFileTaggingLogService
{
    /// <summary>
    /// The two success methods fix the result to SUCCEED, while the failure method takes the result
    /// from the caller.
    /// </summary>
    public FileTaggingLogService(IEventBusFactory eventBusFactory, IEventBusTenantProvider eventBusTenantProvider)
        : base(eventBusFactory, eventBusTenantProvider)
    {
    }

    /// <summary>
    /// Log enable, diasable event
    /// </summary>
    /// <param name="fileTaggingConfig"></param>
    /// <param name="user"></param>
    /// <param name="storage"></param>
    /// <param name="action"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogSuccessfulEnableDisable(FileTaggingConfig fileTaggingConfig, User user, Storage storage, FileTaggingAction action, CancellationToken cancellationToken = default)
    {
        // No tag type is passed here, so this entry carries only the config, action, storage and
        // user.
        FileTaggingLog fileTaggingLogInfo = CreateLog(fileTaggingConfig, UpdateScanConfigLogResult.Success, action, storage, user);
        await PublishAddLogEvent(fileTaggingLogInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Log successful update tag event
    /// </summary>
    /// <param name="fileTaggingConfig"></param>
    /// <param name="user"></param>
    /// <param name="storage"></param>
    /// <param name="action"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogSuccessfulTagUpdate(FileTaggingConfig fileTaggingConfig, User user, Storage storage, FileTaggingAction action, FileTagType fileTagType, CancellationToken cancellationToken = default)
    {
        // Differs from the enable/disable log only by adding the tag type to the entry.
        FileTaggingLog fileTaggingLogInfo = CreateLog(fileTaggingConfig, UpdateScanConfigLogResult.Success, action, storage, user, fileTagType);
        await PublishAddLogEvent(fileTaggingLogInfo, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    ///  Log failed update event
    /// </summary>
    /// <param name="fileTaggingConfig"></param>
    /// <param name="user"></param>
    /// <param name="storage"></param>
    /// <param name="result"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task LogFailedUpdate(FileTaggingConfig fileTaggingConfig, User user, Storage storage, UpdateScanConfigLogResult result, CancellationToken cancellationToken = default)
    {
       // The action is always UPDATE here, whatever operation failed; only the result tells
       // failures apart.
       FileTaggingLog fileTaggingLogInfo = CreateLog(fileTaggingConfig, result, FileTaggingAction.UpdateFailed, storage, user);
        await PublishAddLogEvent(fileTaggingLogInfo, cancellationToken).ConfigureAwait(false);
    }
}
