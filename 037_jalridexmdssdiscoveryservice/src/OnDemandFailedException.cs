/*
 * Exception for a failed on-demand request; only this assembly can construct it.
 */
namespace jalridex.mdss.discovery.service;

public sealed class OnDemandFailedException : Exception
{
    internal OnDemandFailedException(string message):base(message) {}
}
