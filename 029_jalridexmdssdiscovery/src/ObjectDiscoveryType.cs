namespace jalridex.mdss.discovery;

/// <summary>
/// Context in which an object was discovered.
/// </summary>
public enum ObjectDiscoveryType
{
    Undefined = -1,
    Discovery = 0,
    Rediscovery = 1,
    OnDemand = 2,
    ScanJobObject = 3,
    // Names the job dispatcher (012) uses.
    StorageObject = Rediscovery,
}
