using jalridex.mdss.core.infrastructure;

namespace jalridex.mdss.workflowmanager.service;

internal interface ICloudRtpPollingLimitValidator
{
    /// <summary>
    /// True while running polling real-time scans stay under CLOUD_RTP_POLLING_LIMIT.
    /// </summary>
    Task<bool> IsLimitReached(RealTimeHandlingType? handlingType, CancellationToken cancellationToken);
}
