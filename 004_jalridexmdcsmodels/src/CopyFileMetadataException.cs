/*
 * Thrown when copying a file's metadata fails; its only constructor wraps the underlying
 * exception.
 */
namespace jalridex.mdcs.models;

public sealed class CopyFileMetadataException : Exception
{
    public CopyFileMetadataException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
