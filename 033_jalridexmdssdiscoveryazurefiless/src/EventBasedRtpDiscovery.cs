namespace jalridex.mdss.discovery.azurefiles.service
{
    internal sealed partial class EventBasedRtpDiscovery : IRtpDiscovery
    {
    }
}
