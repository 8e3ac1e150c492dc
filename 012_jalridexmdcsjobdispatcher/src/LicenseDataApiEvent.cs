/*
 * Event-bus message wrapping one required license query response from the license client.
 */
using jalridex.mdcs.license.client;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher;

[Serializable]
public sealed class LicenseDataApiEvent : EventBusInternalMessage
{
    public required GetLicenseQueryResponse License { get; set; }
}
