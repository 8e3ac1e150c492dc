/*
 * Upgrades an import config JSON string from the V210 storage layout to V211. The text is parsed
 * and its type names are rewritten with one name map, then read into the V210 legacy model with
 * type-name handling. Each storage is rebuilt as its V211 class, and the result is written out,
 * rewritten with a second map and returned indented. Source, StorageCredentials, ScanConfig, Id
 * and Name carry over as they are, and unmatched top-level properties ride along through
 * ExtraProperties.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;

namespace jalridex.mdcs.import.data;

public sealed class ImportConfigUpgradeToVersion211 : IImportConfigUpgrade
{
    private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version211;

    public string UpgradeImportConfig(string importConfigString)
    {
        // The first rewrite runs on the raw text before any typed read, so the following
        // deserialize sees only names produced by this map.
        var importConfigObj = GetConfigObject(importConfigString, LegacyAssemblyFullyQualifiedNames210To211.V210LegacyAssemblyFullyQualifiedNameDictionary);
        importConfigString = JsonConvert.SerializeObject(importConfigObj);

        // A JSON literal null yields a null result, which the ?. chains below turn into null
        // Storages and ExtraProperties instead of an exception.
        var importExportSettingsLegacy210 = JsonConvert.DeserializeObject<ImportExportSettingsLegacy210>(importConfigString, SerializationHelper.DefaultWithTypeNameHandling);

        var legacy210To211 = new ImportExportSettingsLegacy211
        {
            Storages = importExportSettingsLegacy210?.Storages?.Select(CreateUpgradedStorage).ToList(),
            Version = UpgradeVersion,
            ExtraProperties = importExportSettingsLegacy210?.ExtraProperties
        };

        var importConfigString211 = JsonConvert.SerializeObject(legacy210To211, SerializationHelper.DefaultWithTypeNameHandling);
        var importConfigObj211 = GetConfigObject(importConfigString211, LegacyAssemblyFullyQualifiedNames210To211.V211LegacyAssemblyFullyQualifiedNameDictionary);

        return JsonConvert.SerializeObject(importConfigObj211, Formatting.Indented, SerializationHelper.DefaultWithTypeNameHandling);
    }

    /// <summary>
    /// Example: AmazonS3 with IsCompatibleStorage true gives S3CompatibleStorageLegacy211, and Smb
    /// with it true gives SmbCompatibleStorageLegacy211. Any other StorageType value throws
    /// ArgumentOutOfRangeException named "StorageType", which aborts the whole upgrade when ToList
    /// runs the Select.
    /// </summary>
    private StorageLegacy211 CreateUpgradedStorage(StorageLegacy210 storageLegacy)
    {
        return storageLegacy.StorageType switch
        {
            StorageTypeLegacy210.AmazonS3 => storageLegacy.IsCompatibleStorage
                ? CreateStorageWithType<S3CompatibleStorageLegacy211>(storageLegacy.Name, storageLegacy.ScanConfig, storageLegacy.Id, storageLegacy.StorageCredentials, storageLegacy.Source)
                : CreateStorageWithType<AmazonS3StorageLegacy211>(storageLegacy.Name, storageLegacy.ScanConfig, storageLegacy.Id, storageLegacy.StorageCredentials, storageLegacy.Source),
            StorageTypeLegacy210.OneDrive => CreateStorageWithType<OneDriveStorageLegacy211>(storageLegacy.Name, storageLegacy.ScanConfig, storageLegacy.Id, storageLegacy.StorageCredentials, storageLegacy.Source),
            StorageTypeLegacy210.Box => CreateStorageWithType<BoxStorageLegacy211>(storageLegacy.Name, storageLegacy.ScanConfig, storageLegacy.Id, storageLegacy.StorageCredentials, storageLegacy.Source),
            StorageTypeLegacy210.Smb => storageLegacy.IsCompatibleStorage
                ? CreateStorageWithType<SmbCompatibleStorageLegacy211>(storageLegacy.Name, storageLegacy.ScanConfig, storageLegacy.Id, storageLegacy.StorageCredentials, storageLegacy.Source)
                : CreateStorageWithType<DellIsilonStorageLegacy211>(storageLegacy.Name, storageLegacy.ScanConfig, storageLegacy.Id, storageLegacy.StorageCredentials, storageLegacy.Source),
            _ => throw new ArgumentOutOfRangeException(nameof(storageLegacy.StorageType))
        };
    }

    /// <summary>
    /// Only these five members are copied; every other V211 member keeps the value its
    /// parameterless constructor gives it.
    /// </summary>
    private static StorageLegacy211 CreateStorageWithType<T>(string name, ScanConfigLegacy211 scanConfig, string storageId, StorageCredentialsLegacy213 storageCredentials,
        StorageSourceLegacy213 storageSource) where T : StorageLegacy211, new() =>
        new T
        {
            Id = storageId,
            Name = name,
            ScanConfig = scanConfig,
            Source = storageSource,
            StorageCredentials = storageCredentials
        };

    /// <summary>
    /// Only JsonReaderException is wrapped; other failures while rewriting propagate as they are.
    /// Source and StorageCredentials lookups are passed on without a null check.
    /// </summary>
    private static JObject GetConfigObject(string configString, IDictionary<string, string> assemblies)
    {
        try
        {
            var configObject = JObjectParser.Parse(configString);
            var storagesProperty = JObjectParser.GetProperty(configObject, "Storages")!;
            // Storage-level type names are rewritten first, then each storage's Source and
            // StorageCredentials values, all with the same map.
            JObjectParser.ReplaceTypes(storagesProperty, assemblies);

            storagesProperty.ForEach(current =>
            {
                var source = JObjectParser.GetPropertyType(current, "Source")!;
                JObjectParser.ReplacePropertyValue(source, assemblies);

                var storageCredentials = JObjectParser.GetPropertyType(current, "StorageCredentials")!;
                JObjectParser.ReplacePropertyValue(storageCredentials, assemblies);
            });

            return configObject;
        }
        catch (JsonReaderException e)
        {
            throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json", e);
        }
    }
}

/// <summary>
/// With DataContract, Newtonsoft serializes only members marked DataMember, internal ones included.
/// </summary>
[DataContract]
public sealed class ImportExportSettingsLegacy210
{
    [DataMember]
    public IEnumerable<StorageLegacy210>? Storages { get; set; }

    /// <summary>
    /// Collects JSON properties that match no member, so settings other than Storages survive into
    /// the V211 object.
    /// </summary>
    [JsonExtensionData] internal IDictionary<string, JToken>? ExtraProperties { get; set; }
}

[DataContract]
public abstract class StorageLegacy210
{
    /// <summary>
    /// A storage read from JSON that has no ScanConfig still carries a default one.
    /// </summary>
    protected StorageLegacy210() => ScanConfig = new();

    [DataMember]
    internal string? Id { get; set; }

    [DataMember]
    internal string? Name { get; set; }

    [DataMember]
    public StorageTypeLegacy210 StorageType { get; set; }

    [DataMember]
    internal StorageSourceLegacy213? Source { get; set; }

    [DataMember]
    internal StorageCredentialsLegacy213? StorageCredentials { get; set; }

    [DataMember]
    internal ScanConfigLegacy211? ScanConfig { get; set; }

    /// <summary>
    /// Picks the compatible or the other V211 class for AmazonS3 and Smb storages, and is ignored
    /// for OneDrive and Box.
    /// </summary>
    [DataMember]
    internal bool IsCompatibleStorage { get; set; }
}

/// <summary>
/// Each subclass sets StorageType in its constructor, so JSON that names the class but omits
/// StorageType still takes the right upgrade branch.
/// </summary>
[DataContract]
internal sealed class AmazonS3StorageLegacy210 : StorageLegacy210
{
    public AmazonS3StorageLegacy210() => StorageType = StorageTypeLegacy210.AmazonS3;
}

[DataContract]
internal sealed class BoxStorageLegacy210 : StorageLegacy210
{
    public BoxStorageLegacy210() => StorageType = StorageTypeLegacy210.Box;
}

[DataContract]
internal sealed class OneDriveStorageLegacy210 : StorageLegacy210
{
    public OneDriveStorageLegacy210() => StorageType = StorageTypeLegacy210.OneDrive;
}

[DataContract]
internal sealed class SmbStorageLegacy210 : StorageLegacy210
{
    public SmbStorageLegacy210() => StorageType = StorageTypeLegacy210.Smb;
}
