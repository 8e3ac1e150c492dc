/*
 * Object discovery failure kinds, with the same values 0 to 2 as ObjectDiscoveryType.
 */
namespace jalridex.mdss.discovery;

public enum ObjectDiscoveryFailedType
{
    Discovery = 0,
    Rediscovery = 1,
    OnDemand = 2,
}
