/*
 * Counterpart of IPostActionHandler for files that failed to scan, with the same validator checks.
 */
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.post.actions.service;

internal interface IPostActionScanFailedHandler : IPostActionHandlerValidator
{
    Task HandleFailedToScanFileEvent(FailedToScanFileEvent failedToScanFileEvent, PostActionData postActionData, CancellationToken cancellationToken = default);
}
