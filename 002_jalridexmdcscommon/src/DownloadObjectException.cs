/*
 * Sealed exception built from a message, or wrapping another exception and reusing its message.
 */
namespace jalridex.mdcs.common;

public sealed class DownloadObjectException : Exception
{
    public DownloadObjectException(Exception exception) : base(exception.Message, exception)
    {
        
    }
    
    public DownloadObjectException(string message) : base(message)
    {
        
    }
    
    
}
