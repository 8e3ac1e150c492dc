/*
 * Several names alias values 0 to 3 and compare equal to them; only Resume has its own value.
 */
namespace jalridex.mdss.discovery;

public enum DiscoveryMode
{
    Storage = 0,
    Directory = 1,
    Object = 2,
    Database = 3,
    FullDiscovery = Storage,
    OnDemand = Directory,
    OnDemandFile = Object,
    OnDemandFiltered = Database,
    WebHookObject = Object,
    Resume = 4
}
