/*
 * Exception carrying a Result in its Result property; its message stays the base default.
 */
using jalridex.mdcs.eventbus;

namespace jalridex.mdcs.post.actions.service;

internal sealed class RevertEncryptedFilePostActionException : Exception
{
    public Result Result { get; }

    public RevertEncryptedFilePostActionException(Result result)
    {
        this.Result = result;
    }
}
