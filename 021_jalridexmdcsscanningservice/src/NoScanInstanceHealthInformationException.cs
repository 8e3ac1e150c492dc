/*
 * Declares an exception type for when no health information exists for scan instances, carrying
 * only a message.
 */
namespace jalridex.mdcs.scanning.service;

public sealed class NoScanInstanceHealthInformationException : Exception
{
    public NoScanInstanceHealthInformationException(string exceptionMessage) : base(exceptionMessage)
    {
    }

}
