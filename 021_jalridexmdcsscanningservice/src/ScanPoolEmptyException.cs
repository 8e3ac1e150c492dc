/*
 * Declares an exception type for when a scan pool is empty, carrying only a message.
 */
namespace jalridex.mdcs.scanning.service;


public sealed class ScanPoolEmptyException : Exception
{
    public ScanPoolEmptyException(string message) : base(message)
    {
    }
}
