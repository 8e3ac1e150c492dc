/*
 * Upgrades an import configuration JSON string from the 2.1.1 shape to the 2.1.2 shape. The raw
 * text is parsed into a JObject, and its storage, source and credential type names are rewritten
 * with the 2.1.1 name dictionary before the JSON is deserialized into
 * ImportExportSettingsLegacy211. Each storage is then rebuilt as the matching 2.1.2 subclass, and
 * MetaDefenderCores moves out of the extension data into its own property. The new object is
 * serialized and passed through the same type-name rewrite, this time with the 2.1.2 dictionary.
 * The first rewrite runs before the typed step and the second after it, so each side sees only the
 * name forms its own dictionary produces.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;
using System;
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Holds no instance state; all data is static or local, so one instance can run any number of
    /// upgrades.
    /// </summary>
    public sealed class ImportConfigUpgradeToVersion212 : IImportConfigUpgrade
    {
        /// <summary>
        /// Written into the Version of every upgraded config, marking the result as being at 2.1.2.
        /// </summary>
        private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version212;
        /// <summary>
        /// Extension-data key under which a 2.1.1 config holds the MetaDefenderCore list; in 2.1.2
        /// that list has a typed property instead.
        /// </summary>
        private const string MetaDefenderCoresKey = "MetaDefenderCores";

        /// <summary>
        /// Returns indented JSON for the 2.1.2 config. Either parse pass throws
        /// ImportConfigUpgradeException on invalid JSON. A storage whose vendor has no case below
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string UpgradeImportConfig(string importConfigString)
        {
            // Forward 2.1.1 mapping, applied before any typed deserialization happens.
            var dictionary = LegacyAssemblyFullyQualifiedNames211To212.V211LegacyAssemblyFullyQualifiedNameDictionary;

            var jsonWithTypes = GetConfigObject(importConfigString, dictionary);
            // Turning the rewritten JObject back into text lets the typed deserializer below see
            // the replaced type names instead of the original ones.
            importConfigString = JsonConvert.SerializeObject(jsonWithTypes);
            
            // sideVersion can be null. Every later access is null-conditional, so that case still
            // yields a settings object with only Version set.
            var sideVersion = JsonConvert.DeserializeObject<ImportExportSettingsLegacy211>(importConfigString, SerializationHelper.DefaultWithTypeNameHandling);
            // Read before the removal below, because both use the same ExtraProperties dictionary.
            var metaDefenderCores = GetValueFromExtraProperty<IEnumerable<MetaDefenderCoreLegacy212>>(sideVersion, MetaDefenderCoresKey);
            // Removing the key keeps the cores from being carried twice: once through
            // MetaDefenderCores and again inside the ExtraProperties handed on to the new
            // settings.
            sideVersion?.ExtraProperties?.Remove(MetaDefenderCoresKey);

            // ToList runs CreateUpgradedStorage for every storage right here, so an unknown vendor
            // fails the whole upgrade before anything is serialized. Other unmatched top-level
            // properties reach the new settings through the same ExtraProperties dictionary.
            var legacy212 = new ImportExportSettingsLegacy212
            {
                Storages = sideVersion?.Storages?.Select(CreateUpgradedStorage).ToList(),
                ExtraProperties = sideVersion?.ExtraProperties,
                MetaDefenderCores = metaDefenderCores,
                
                Version = UpgradeVersion
            };

            // Serialized with the same settings used for reading, so the output carries the 2.1.2
            // type names that the second rewrite maps.
            var settingsWithType = JsonConvert.SerializeObject(legacy212, formatting: Formatting.Indented, SerializationHelper.DefaultWithTypeNameHandling);

            // Reverse mapping for 2.1.2, applied to the freshly serialized settings.
            var dictionaryAfter = LegacyAssemblyFullyQualifiedNames211To212.V212LegacyAssemblyFullyQualifiedNameDictionary;
            var normalizedJson = GetConfigObject(settingsWithType, dictionaryAfter);

            // The rewritten JObject is serialized once more to give the final indented text.
            return JsonConvert.SerializeObject(normalizedJson, formatting: Formatting.Indented, SerializationHelper.DefaultWithTypeNameHandling);
        }

        /// <summary>
        /// Chooses the concrete 2.1.2 storage class from the old storage's vendor and hands every
        /// field to CreateStorageWithType. For example, a storage whose StorageType.VendorType is
        /// Box becomes a BoxStorageLegacy212 with the same Id, Name, Source and credentials.
        /// </summary>
        private StorageLegacy212 CreateUpgradedStorage(StorageLegacy211 storageLegacy)
        {
            StorageLegacy212 createdStorage;
            switch (storageLegacy.StorageType.VendorType)
            {
                case StorageVendorType.AmazonS3:
                    createdStorage = CreateStorageWithType<AmazonS3StorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                case StorageVendorType.OneDrive:
                    createdStorage = CreateStorageWithType<OneDriveStorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                case StorageVendorType.Box:
                    createdStorage = CreateStorageWithType<BoxStorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                case StorageVendorType.SmbCompatible:
                    createdStorage = CreateStorageWithType<SmbCompatibleStorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                case StorageVendorType.DellIsilon:
                    createdStorage = CreateStorageWithType<DellIsilonStorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                case StorageVendorType.AzureFiles:
                    createdStorage = CreateStorageWithType<AzureFilesStorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                case StorageVendorType.S3Compatible:
                    createdStorage = CreateStorageWithType<S3CompatibleStorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                case StorageVendorType.AzureBlob:
                    createdStorage = CreateStorageWithType<AzureBlobStorageLegacy212>(storageLegacy.Name,
                        storageLegacy.ScanConfig,
                        storageLegacy.Id,
                        storageLegacy.StorageCredentials,
                        storageLegacy.Source);
                    break;
                // A vendor without a case here has no 2.1.2 class. The exception aborts the
                // upgrade from inside the Select in UpgradeImportConfig.
                default:
                    throw new ArgumentOutOfRangeException(nameof(storageLegacy.StorageType));
            }

            return createdStorage;
        }

        /// <summary>
        /// Builds a T and turns the 2.1.1 scan config into the nested 2.1.2 form. In 2.1.1 the
        /// move/delete remediation settings are flat booleans plus three storage configs. The two
        /// ShouldTreat flags go into ConfigurableBlockingStrategy, and BlockingStrategy is always
        /// Configurable. Each Is…RemediationPostActionEnabled flag becomes IsEnabled on its
        /// matching remediation config, next to a field-by-field copy of that kind's storage
        /// config. scanConfig and its nested configs must be non-null; the 2.1.1 constructors
        /// create them by default.
        /// </summary>
        private static StorageLegacy212 CreateStorageWithType<T>(string name, ScanConfigLegacy211 scanConfig, string storageId,
            StorageCredentialsLegacy213 storageCredentials,
            StorageSourceLegacy213 storageSource) where T : StorageLegacy212, new()
        {
            // The new() constraint lets the method create whichever subclass the caller picked.
            // StorageType is never assigned here, so any value it has comes from T itself.
            var storage = new T
            {
                Id = storageId,
                Name = name,
                ScanConfig = new ScanConfigLegacy212()
                {
                    MetaDefenderCoreId = scanConfig.MetaDefenderCoreId,
                    NewFilesScanConfig = new NewFilesScanConfigLegacy212()
                    {
                        IsEnabled = scanConfig.NewFilesScanConfig.IsEnabled,
                        StartDate = scanConfig.NewFilesScanConfig.StartDate
                    },
                    ScanSchedules = scanConfig.ScanSchedules,
                    PostActionsScanConfig = new PostActionsScanConfigLegacy212()
                    {
                        DeepCdrConfig = scanConfig.PostActionsScanConfig.DeepCdrConfig,
                        IsTaggingPostActionEnabled = scanConfig.PostActionsScanConfig.IsTaggingPostActionEnabled,
                        MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy212()
                        {
                            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy212()
                            {
                                ShouldTreatFilesWithSensitiveDataAsBlocked = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.ShouldTreatFilesWithSensitiveDataAsBlocked,
                                ShouldTreatFilesWithVulnerabilitiesAsBlocked = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.ShouldTreatFilesWithVulnerabilitiesAsBlocked
                            },
                            BlockingStrategy = FileBlockingStrategy.Configurable,
                            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy212()
                            {
                                IsEnabled = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.IsAllowedFileRemediationPostActionEnabled,
                                MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy212()
                                {
                                    StorageId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileStorageConfig.StorageId,
                                    UserId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileStorageConfig.UserId,
                                    OneDriveId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileStorageConfig.OneDriveId,
                                    OneDriveItemId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileStorageConfig.OneDriveItemId,
                                    BoxParentId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileStorageConfig.BoxParentId
                                }
                            },
                            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy212()
                            {
                                IsEnabled = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.IsSanitizedFileRemediationPostActionEnabled,
                                MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy212()
                                {
                                    StorageId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileStorageConfig.StorageId,
                                    UserId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileStorageConfig.UserId,
                                    OneDriveId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileStorageConfig.OneDriveId,
                                    OneDriveItemId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileStorageConfig.OneDriveItemId,
                                    BoxParentId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileStorageConfig.BoxParentId
                                }
                            },
                            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy212()
                            {
                                IsEnabled = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.IsBlockedFileRemediationPostActionEnabled,
                                MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy212()
                                {
                                    StorageId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileStorageConfig.StorageId,
                                    UserId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileStorageConfig.UserId,
                                    OneDriveId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileStorageConfig.OneDriveId,
                                    OneDriveItemId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileStorageConfig.OneDriveItemId,
                                    BoxParentId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileStorageConfig.BoxParentId
                                }
                            }
                        }
                    }
                }
            };

            // Source and credentials use the Legacy213 types in both versions, so they are handed
            // over as they are.
            storage.Source = storageSource;
            storage.StorageCredentials = storageCredentials;
            return storage;
        }

        /// <summary>
        /// Parses the text and rewrites type names with the given dictionary. The rewrite covers
        /// the Storages property first, then each storage's Source and StorageCredentials once
        /// StoragePropertyTypesParser has processed that storage. The parsed object is changed in
        /// place and returned.
        /// </summary>
        private static JObject GetConfigObject(string configString, IDictionary<string, string> assemblies)
        {
            try
            {
                var configObject = JObjectParser.Parse(configString);

                var property = JObjectParser.GetProperty(configObject, "Storages");
                JObjectParser.ReplaceTypes(property, assemblies);

                // Null-conditional, so when GetProperty yields no Storages the per-storage step is
                // skipped.
                property?.ForEach(current =>
                {
                    StoragePropertyTypesParser.ParseCredentialsTypes(current);
                    StoragePropertyTypesParser.ParseSourceTypes(current);

                    var storageSourceTypeProperty = JObjectParser.GetPropertyType(current, "Source");
                    JObjectParser.ReplacePropertyValue(storageSourceTypeProperty, assemblies);

                    var storageCredentialsTypeProperty = JObjectParser.GetPropertyType(current, "StorageCredentials");
                    JObjectParser.ReplacePropertyValue(storageCredentialsTypeProperty, assemblies);
                });

                return configObject;
            }
            catch (JsonReaderException exception)
            {
                // Only JsonReaderException is wrapped; any other failure from the parser helpers
                // propagates unchanged.
                throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json",
                    exception);
            }
        }

        /// <summary>
        /// Reads one value from the extension data and converts it to T by serializing the JToken
        /// and deserializing that text. If the settings, the dictionary or the key is missing,
        /// SingleOrDefault yields a default pair with a null Value, which serializes to null and
        /// comes back as default(T). Dictionary keys are unique, so Single cannot see two matches.
        /// </summary>
        private static T GetValueFromExtraProperty<T>(ImportExportSettingsLegacy211 legacyImportConfig, string propertyName)
        {
            var metaDefenderCoresToken = legacyImportConfig?.ExtraProperties?.SingleOrDefault(e => e.Key == propertyName).Value;
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(metaDefenderCoresToken));
        }

    }
}
