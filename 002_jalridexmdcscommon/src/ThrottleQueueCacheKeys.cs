namespace jalridex.mdcs.common;

/// <summary>
/// Shared cache keys for the throttle queue depth.
/// </summary>
public static class ThrottleQueueCacheKeys
{
    public const string Prefix = "ThrottleQueueDepth";

    /// <summary>
    /// Builds keys like "ThrottleQueueDepth:name:High", with the enum member's name as the last
    /// part.
    /// </summary>
    public static string GetKey(string queueName, MessagePriority priority)
        => $"{Prefix}:{queueName}:{priority}";
}
