/*
 * Exception for missing scan results, offering the usual constructor set so callers can pass a
 * custom message and wrap an underlying cause.
 */
namespace jalridex.mdss.remediations.service;

public sealed class ScanResultsMissingException : Exception
{
    /// <summary>
    /// With no arguments, the exception uses a fixed default message.
    /// </summary>
    public ScanResultsMissingException()
        : base("Failed to get scan results information")
    {
    }

    public ScanResultsMissingException(string message)
        : base(message)
    {
    }

    public ScanResultsMissingException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
