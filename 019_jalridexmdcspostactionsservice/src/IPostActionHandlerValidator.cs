/*
 * Two checks made before a post action: a synchronous per-storage switch and an asynchronous check
 * on the action's data.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.post.actions.service;

internal interface IPostActionHandlerValidator
{
    bool IsPostActionEnabled(Storage storage);
    Task<bool> CanDoPostAction(PostActionData postActionData, CancellationToken cancellationToken = default);
}
