/*
 * Holds an optional real-time handling type and enabled flag, both set only through init.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

internal sealed class RealTimeScanAuditConfig
{
    #region Init properties

    public RealTimeHandlingType? RealTimeHandlingType { get; init; }

    public bool? IsEnabled { get; init; }

    #endregion
}
