/*
 * Thrown when a file delete fails, either wrapping the underlying cause or carrying only a
 * message.
 */
namespace jalridex.mdcs.models;

public sealed class FileDeleteException : Exception
{
    public FileDeleteException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public FileDeleteException(string message)
        : base(message)
    {
    }
}
