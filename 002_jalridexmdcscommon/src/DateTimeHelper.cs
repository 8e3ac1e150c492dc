namespace jalridex.mdcs.common;

public static class DateTimeHelper
{
    public static readonly DateTime MinValueUtc = DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);

    /// <summary>
    /// True when at least cooldownSeconds have passed from lastModified to now, so an object that
    /// is still being written is left for a later pass.
    /// </summary>
    public static bool CooldownHasPassed(DateTime now, DateTime lastModified, int cooldownSeconds = 10) =>
        now - lastModified >= TimeSpan.FromSeconds(cooldownSeconds);
}
