/*
 * Real-time strategy: discover only new objects, or everything dropped on share.
 */
namespace jalridex.mdss.discovery;

public enum RtpHandlingStrategy
{
    DiscoverNewObjects = 0,
    DiscoverAllObjectsDroppedOnShare = 1,
}
