/*
 * Exception types for an empty list, an empty core pool and an unknown balancer.
 */
namespace jalridex.mdcs.load.balancer.service
{
    public sealed class EmptyListException(string message) : Exception(message);

    public sealed class CorePoolEmptyException(string message) : Exception(message);

    public sealed class LoadBalancerNotFoundException(string message) : Exception(message);
}
