/*
 * Holds whether real-time scanning is on, its start date, and the handling type that discovery
 * logs report.
 */
namespace jalridex.mdcs.models;

public sealed class RealTimeScanConfig
{
    public Boolean IsEnabled { get; set; }
    public DateTime StartDate { get; set; }
    public RealTimeHandlingType HandlingType { get; set; }
}
