using System.Runtime.Serialization;
using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.api.gateway
{
    /// <summary>
    /// Event sent to the job dispatcher service to validate the software license
    /// </summary>
    [DataContract]
    internal sealed class LicenseValidationEvent : EventBusInternalMessage
    {
    }
}
