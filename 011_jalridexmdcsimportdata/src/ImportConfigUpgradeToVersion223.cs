using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace jalridex.mdcs.import.data;

/// <summary>
/// Converts a configuration saved in the 2.2.2 shape into the 2.2.3 shape. Both shapes hold the
/// same sections under the same names; 2.2.3 adds the role ARN to the Amazon S3 credentials, which
/// a 2.2.2 export has none of, so every section is carried over by name and stamped 2.2.3.
/// </summary>
public sealed class ImportConfigUpgradeToVersion223 : IImportConfigUpgrade
{
    private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version223;

    public string UpgradeImportConfig(string importConfig)
    {
        var legacyConfig = GetLegacyImportConfig(importConfig);

        var upgradedConfig = legacyConfig is null
            ? new ImportExportSettingsLegacy223()
            : JObject.FromObject(legacyConfig).ToObject<ImportExportSettingsLegacy223>()!;
        upgradedConfig.Version = UpgradeVersion;

        return JsonConvert.SerializeObject(upgradedConfig);
    }

    private static ImportExportSettingsLegacy222? GetLegacyImportConfig(string configString)
    {
        try
        {
            return JsonConvert.DeserializeObject<ImportExportSettingsLegacy222>(configString);
        }
        catch (JsonException e)
        {
            throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json", e);
        }
    }
}
