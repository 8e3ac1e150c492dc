/*
 * Internal sealed exception carrying a message and, optionally, the exception that caused it.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class DeepCdrPostActionException : Exception
{
    public DeepCdrPostActionException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public DeepCdrPostActionException(string message) : base(message)
    {
    }
}
