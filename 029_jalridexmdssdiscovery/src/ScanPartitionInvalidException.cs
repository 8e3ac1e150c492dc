/*
 * Exception raised with a message when a scan partition is invalid.
 */
namespace jalridex.mdss.discovery;

public sealed class ScanPartitionInvalidException(string message) : Exception(message)
{
}
