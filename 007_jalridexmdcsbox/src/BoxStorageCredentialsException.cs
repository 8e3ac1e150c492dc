/*
 * Exception for credential problems that passes only a message to its BoxSdkRequestException base.
 */
namespace jalridex.mdcs.box;

public sealed class BoxStorageCredentialsException : BoxSdkRequestException
{
    public BoxStorageCredentialsException(string message) : base(message)
    {
    }
}
