using jalridex.mdss.eventbus.common;

namespace jalridex.mdcs.job.dispatcher
{
    /// <summary>
    /// DTO to be transmitted via the eventbus indicating that the gateway needs
    /// to validate the license.
    /// </summary>
    [Serializable]
    public sealed class LicenseValidationEvent : EventBusInternalMessage
    {
    }
}
