/*
 * Thrown when a file upload fails, either wrapping the underlying cause or carrying only a
 * message.
 */
namespace jalridex.mdcs.models;

public sealed class FileUploadException : Exception
{
    public FileUploadException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    public FileUploadException(string message) : base(message)
    {
    }
}
