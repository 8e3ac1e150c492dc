/*
 * Real-time scan settings: a start date and a handling type.
 */
using System;

namespace jalridex.mdss.discovery;

[Serializable]
public sealed class RealTimeScanConfigMessage
{
    public DateTime StartDate { get; set; }
    public RealTimeHandlingTypeMessage HandlingType { get; set; }
}
