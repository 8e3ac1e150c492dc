/*
 * Defines the config versions known to the import upgrade code and, in BreakingChangesVersions,
 * the ascending list of versions that each have an upgrade step.
 */
namespace jalridex.mdcs.import.data;

internal static class ImportConfigBreakingChangesVersions
{
    public static readonly Version Version211 = new(2, 1, 1);
    public static readonly Version Version212 = new(2, 1, 2);
    public static readonly Version Version213 = new(2, 1, 3);
    public static readonly Version Version214 = new(2, 1, 4);
    public static readonly Version Version217 = new(2, 1, 7);
    public static readonly Version Version222 = new(2, 2, 2);
    public static readonly Version Version223 = new(2, 2, 3);
    public static readonly Version Version300 = new(3, 0, 0);
    public static readonly Version Version312 = new(3, 1, 2);
    public static readonly Version Version313 = new(3, 1, 3);
    
    /// <summary>
    /// Keep this list ascending: the factory keys its upgrades by list index, and GetUpgrades walks
    /// the list front to back.
    /// </summary>
    internal static readonly IList<Version> BreakingChangesVersions = new List<Version>
    {
        Version217,
        Version222,
        Version223,
        Version300,
        Version312,
        Version313
    };
}
