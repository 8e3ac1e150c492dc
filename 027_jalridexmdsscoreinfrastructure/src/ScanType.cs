/*
 * Classifies how a scan was started, with aliases mapping other names onto the seven base values 0
 * to 6.
 */
namespace jalridex.mdss.core.infrastructure;

public enum ScanType
{
    Instant,
    Scheduled,
    RealTime,
    FirstShot,
    Full,
    RePostDiscovery,
    ScanJob,
    // Names the workflow manager (061) uses.
    Rtp = RealTime, RealTimeScan = RealTime, Resident = RealTime, ContinuousMonitoring = RealTime, File = Instant,
    // Names the job dispatcher (012) uses.
    Manual = Instant,
    Collective = Scheduled,
    ScheduleProcess = Scheduled,
    RealTimeProtection = RealTime,
    RealtimeProcess = RealTime,
    MTH = Instant,
    SH = Scheduled,
    /// <summary>
    /// SHFile is explicitly 7, one past ScanJob.
    /// </summary>
    SHFile = 7,
}
