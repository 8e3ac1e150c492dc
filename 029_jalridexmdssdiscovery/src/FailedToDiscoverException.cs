/*
 * Exception signalling that discovery failed; it carries no message or details.
 */
namespace jalridex.mdss.discovery;

public class FailedToDiscoverException : Exception
{
    public FailedToDiscoverException() { }
}
