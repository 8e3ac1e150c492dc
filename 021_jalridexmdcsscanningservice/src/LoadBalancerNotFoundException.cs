/*
 * Declares an exception type for when a load balancer cannot be found, carrying only a message.
 */
namespace jalridex.mdcs.scanning.service;

public sealed class LoadBalancerNotFoundException : Exception
{
    public LoadBalancerNotFoundException(string message) : base(message)
    {
    }
}
