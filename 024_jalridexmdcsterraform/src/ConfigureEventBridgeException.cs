/*
 * Wraps an underlying exception with a message; only this assembly can construct it.
 */
namespace jalridex.mdcs.terraform;

public sealed class ConfigureEventBridgeException: Exception 
{
    internal ConfigureEventBridgeException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
