namespace jalridex.mdcs.common;

public static class CommonVersions
{
    /// <summary>
    /// The version a development build reports and writes into its exports; configs carrying it
    /// are imported without upgrades.
    /// </summary>
    public static readonly Version DevelopmentVersion = new(0, 0, 0);

    /// <summary>
    /// Taken for a config that names no version: older than every release, so every upgrade runs.
    /// </summary>
    public static readonly Version DefaultVersion = new(1, 0, 0);
}
