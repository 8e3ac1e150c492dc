namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// Mirrors RealTimeHandlingType value for value.
/// </summary>
public enum RealTimeHandlingTypeDto
{
    Polling, EventBased,
    Notification = EventBased,
    // Names the workflow manager (061) uses.
    CLOUD = Polling, Push = EventBased,
}
