/*
 * Sealed internal exception built from a message, optionally wrapping the inner exception that
 * caused it.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class MoveFilePostActionException : Exception
{
    public MoveFilePostActionException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public MoveFilePostActionException(string message) : base(message)
    {

    }
}
