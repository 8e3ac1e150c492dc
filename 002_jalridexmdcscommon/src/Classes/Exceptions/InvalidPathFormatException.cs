/*
 * Signals a path that is not a drive-letter, UNC or POSIX absolute path. Because it derives from
 * ProtectedPathException, handlers that catch the base type also catch it.
 */
namespace jalridex.mdcs.common.Classes.Exceptions;

public sealed class InvalidPathFormatException : ProtectedPathException
{
    public const string ErrorMessage = "Path format is not supported. Use a standard drive-letter path (e.g. C:\\mount), a UNC path (e.g. \\\\server\\share), or a POSIX absolute path (e.g. /mnt/share).";
    
    public InvalidPathFormatException() : base(ErrorMessage)
    {
    }
}
