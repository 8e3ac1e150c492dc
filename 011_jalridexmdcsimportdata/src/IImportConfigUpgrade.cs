/*
 * Contract for one step that rewrites an import configuration string.
 */
namespace jalridex.mdcs.import.data;

public interface IImportConfigUpgrade
{
    string UpgradeImportConfig(string importConfig);
}
