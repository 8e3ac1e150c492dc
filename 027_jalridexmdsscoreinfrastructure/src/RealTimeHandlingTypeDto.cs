namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Mirrors RealTimeHandlingType value for value.
/// </summary>
public enum RealTimeHandlingTypeDto
{
    Polling, EventBased,
    Notification = EventBased
}
