/*
 * Declares an exception type for when no scan instances are available, carrying only a message.
 */
namespace jalridex.mdcs.scanning.service;

public sealed class NoScanInstancesAvailableException : Exception
{
    public NoScanInstancesAvailableException(string exceptionMessage) : base(exceptionMessage)
    {
    }
}
