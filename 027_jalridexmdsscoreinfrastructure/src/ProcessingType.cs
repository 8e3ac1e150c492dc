/*
 * Kind of processing run, from on-demand to rescan.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ProcessingType
{
    OnDemand,
    RealTime,
    Initial,
    Repeated,
    Scan,
    Rescan
}
