/*
 * Handles a scanned-file event with its post-action data; the enablement checks come from
 * IPostActionHandlerValidator.
 */
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.post.actions.service;

internal interface IPostActionHandler : IPostActionHandlerValidator
{
    Task HandleFileScannedEvent(FileScannedEvent fileScannedEvent, PostActionData postActionData, CancellationToken cancellationToken = default);
}
