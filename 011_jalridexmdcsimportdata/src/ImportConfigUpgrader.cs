/*
 * Reads the Version field of an imported JSON config and, unless it is the development version,
 * runs the text through the upgrades the factory returns, each step receiving the previous step's
 * output. Invalid JSON and unreadable versions both surface as ImportConfigUpgradeException.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;

namespace jalridex.mdcs.import.data;

public sealed class ImportConfigUpgrader : IImportConfigUpgrader
{
    private readonly IImportConfigVersionUpgradeFactory _importConfigVersionUpgradeFactory;

    public ImportConfigUpgrader(IImportConfigVersionUpgradeFactory importConfigVersionUpgradeFactory)
    {
        _importConfigVersionUpgradeFactory = importConfigVersionUpgradeFactory ??
                                             throw new ArgumentNullException(nameof(importConfigVersionUpgradeFactory));
    }

    public string UpgradeImportConfig(string importedConfig)
    {
        var importConfigVersion = GetConfigVersion(importedConfig);
        if (importConfigVersion == CommonVersions.DevelopmentVersion) return importedConfig;

        var upgrades = _importConfigVersionUpgradeFactory.GetUpgrades(importConfigVersion);
        // Aggregate starts from the original text and feeds each upgrade the previous result; with
        // no upgrades the input comes back unchanged.
        return upgrades.Aggregate(importedConfig, (current, upgrade) => upgrade.UpgradeImportConfig(current));
    }

    public bool IsVersionOutdated(string importedConfig)
    {
        var importConfigVersion = GetConfigVersion(importedConfig);
        var currentVersion = new Version("2.1.4");
        // Only a version below 2.1.4 counts as outdated: 2.1.3 gives true, while 2.1.4 or 3.0.0
        // give false.
        return importConfigVersion.CompareTo(currentVersion) == -1;
    }


    private static Version GetConfigVersion(string importedConfig)
    {
        JObject jsonObject;
        try
        {
            jsonObject = JObject.Parse(importedConfig);
        }
        catch (JsonReaderException e)
        {
            throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json", e);
        }

        var versionAsString = jsonObject["Version"]?.Value<string>();
        // A missing, null or empty Version field means CommonVersions.DefaultVersion rather than
        // an error.
        if (string.IsNullOrEmpty(versionAsString)) return CommonVersions.DefaultVersion;

        // Parse failures, such as a bad format or a single component like "2", become
        // ImportConfigUpgradeException too.
        try
        {
            return Version.Parse(versionAsString);
        }
        catch (Exception e)
        {
            throw new ImportConfigUpgradeException("Failed to parse version from import config", e);
        }
    }
}
