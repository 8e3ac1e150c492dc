/*
 * Sealed internal exception whose only constructor requires both a message and an inner cause.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class DeleteFilePostActionException : Exception
{
    public DeleteFilePostActionException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
