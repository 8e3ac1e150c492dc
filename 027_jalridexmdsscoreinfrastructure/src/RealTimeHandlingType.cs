namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Same order as RealTimeHandlingTypeDto; Polling is 0 in both.
/// </summary>
public enum RealTimeHandlingType
{
    Polling, 
    EventBased,
    Notification = EventBased,
    // Names the workflow manager (061) uses.
    CLOUD = Polling, Kick = Polling,
    // Names the job dispatcher (012) uses.
    Local = Polling,
}
