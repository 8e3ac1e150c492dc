/*
 * Sealed internal exception holding a message and, when given, the underlying exception that
 * triggered it.
 */
namespace jalridex.mdcs.post.actions.service;

internal sealed class SanitizationException : Exception
{
    public SanitizationException(string message) : base(message)
    {
    }

    public SanitizationException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
