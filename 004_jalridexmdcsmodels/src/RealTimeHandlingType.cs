namespace jalridex.mdcs.models;

/// <summary>
/// Polling is 0, the default; same values as NewFilesHandlingType.
/// </summary>
public enum RealTimeHandlingType
{
    Polling,
    EventBased
}
