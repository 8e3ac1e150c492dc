/*
 * Maps each breaking-change version to the upgrade that brings a config up to it. For a given
 * config version, it returns in ascending order the upgrades for every breaking-change version
 * above that version.
 */
namespace jalridex.mdcs.import.data;

public sealed class ImportConfigVersionUpgradeFactory : IImportConfigVersionUpgradeFactory
{
    /// <summary>
    /// Keys are taken by list position, so the upgrade bound to each key depends on the order of
    /// BreakingChangesVersions.
    /// </summary>
    private readonly IDictionary<Version, IImportConfigUpgrade> _importConfigUpgradeDictionary =
        new Dictionary<Version, IImportConfigUpgrade>
        {
            {
                ImportConfigBreakingChangesVersions.BreakingChangesVersions[0],
                new ImportConfigUpgradeToVersion217()
            },
            {
                ImportConfigBreakingChangesVersions.BreakingChangesVersions[1],
                new ImportConfigUpgradeToVersion222()
            },
            {
                ImportConfigBreakingChangesVersions.BreakingChangesVersions[2],
                new ImportConfigUpgradeToVersion223()
            },
            {
                ImportConfigBreakingChangesVersions.BreakingChangesVersions[3],
                new ImportConfigUpgradeToVersion300()
            },
            {
                ImportConfigBreakingChangesVersions.BreakingChangesVersions[4],
                new ImportConfigUpgradeToVersion312()
            },
            {
                ImportConfigBreakingChangesVersions.BreakingChangesVersions[5],
                new ImportConfigUpgradeToVersion313()
            }
        };

    public IEnumerable<IImportConfigUpgrade> GetUpgrades(Version configVersion)
    {
        var upgrades = new List<IImportConfigUpgrade>();
        foreach (var breakingChangeVersion in ImportConfigBreakingChangesVersions.BreakingChangesVersions)
        {
            // Example: a 2.2.2 config skips 2.1.7 and 2.2.2 and gets the 2.2.3, 3.0.0, 3.1.2 and
            // 3.1.3 upgrades; a 3.1.3 or newer config gets none.
            if (configVersion >= breakingChangeVersion) continue;
            upgrades.Add(_importConfigUpgradeDictionary[breakingChangeVersion]);
            // Advancing configVersion to the version just reached keeps each later check relative
            // to where the chain of upgrades already is.
            configVersion = breakingChangeVersion;
        }

        return upgrades;
    }
}
