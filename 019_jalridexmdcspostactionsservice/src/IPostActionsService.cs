/*
 * Startup hook of the post-actions service, taking an optional cancellation token.
 */
namespace jalridex.mdcs.post.actions.service;

internal interface IPostActionsService
{
    void OnStarted(CancellationToken cancellationToken = default);
}
