/*
 * Upgrades import configuration strings and tells whether their version is outdated.
 */
namespace jalridex.mdcs.import.data;
public interface IImportConfigUpgrader
{
    string UpgradeImportConfig(string importedConfig);
    bool IsVersionOutdated(string importedConfig);
}
