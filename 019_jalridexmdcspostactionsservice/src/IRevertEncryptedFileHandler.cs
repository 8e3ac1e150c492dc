/*
 * Reverts an encrypted file described by the post-action data and returns the completion event.
 */
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.post.actions.service;

internal interface IRevertEncryptedFileHandler
{
    Task<RevertEncryptedFileCompleteEvent> RevertEncryptedFile(PostActionData postActionData, CancellationToken cancellationToken = default);
}
