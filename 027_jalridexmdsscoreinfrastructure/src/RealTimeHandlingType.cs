namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Same order as RealTimeHandlingTypeDto; Polling is 0 in both.
/// </summary>
public enum RealTimeHandlingType
{
    Polling, 
    EventBased,
    Notification = EventBased
}
