/*
 * Upgrades an import configuration JSON string from the shape of the Legacy212 models to the shape
 * of the Legacy213 models by a round trip through typed objects. UpgradeImportConfig first
 * rewrites embedded type names with GetConfigObject and the V212 name dictionary, then
 * deserializes the result into ImportExportSettingsLegacy212. It maps each storage, scan engine
 * entry and SMTP section into ImportExportSettingsLegacy213 through the private Create helpers and
 * serializes that object with type names. Finally it runs GetConfigObject again with the V213
 * dictionary before returning indented JSON. The two rewrites must stay in this order: the first
 * lets deserialization bind the Legacy212 classes, and the second maps the names written by the
 * second serialization back through the reverse dictionaries.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Holds no instance state; the only shared value is the static UpgradeVersion, so one instance
    /// can upgrade any number of configs.
    /// </summary>
    public sealed class ImportConfigUpgradeToVersion213 : IImportConfigUpgrade
    {
        /// <summary>
        /// Returns indented JSON that carries type names. Text that is not valid JSON surfaces as
        /// ImportConfigUpgradeException from the first GetConfigObject call. A storage whose vendor
        /// the switch does not know throws ArgumentOutOfRangeException while the storages list is
        /// built.
        /// </summary>
        public string UpgradeImportConfig(string importConfigString)
        {
            //Replace the fully qualified names of the types that represent old config format with the fully qualified names of the types
            //that represent the new config format. This is needed because during the json deserialization process, we dynamically resolve
            //the constructor of the referenced objects and we can match new (breaking change) format against old format (initial format) because
            //at deserialization the parameterless .ctor is resolved then all the props are copied from the old format to the new format

            var configObject = GetConfigObject(importConfigString, LegacyAssemblyFullyQualifiedNames212To213.V212LegacyAssemblyFullyQualifiedNameDictionary);

            // The rewritten JObject goes back to text because the typed deserialization below
            // reads from a string; the type-name properties it now holds are ordinary JSON members
            // at this point.
            importConfigString =
                JsonConvert.SerializeObject(configObject);

            // Deserializing with type-name handling lets each storage become the concrete
            // Legacy212 class named by its rewritten type. A config without Storages,
            // MetaDefenderCores or Smtp leaves that member null, and the null-conditional calls
            // below carry the null through.
            var importExportSettingsLegacy212 =
                JsonConvert.DeserializeObject<ImportExportSettingsLegacy212>(
                    importConfigString, SerializationHelper.DefaultWithTypeNameHandling);

            // The input Version is never read: the result always gets UpgradeVersion.
            // ExtraProperties, which collects the JSON members that matched no DataMember, is
            // assigned as the same dictionary instance. ToList forces each Select at once, so
            // mapping errors are thrown here rather than at a later enumeration.
            var importExportSettingsLegacy213 = new ImportExportSettingsLegacy213
            {
                Storages = importExportSettingsLegacy212?.Storages?.Select(CreateUpgradedStorage).ToList(),
                MetaDefenderCores =
                    importExportSettingsLegacy212?.MetaDefenderCores?.Select(CreateMetaDefenderCore).ToList(),
                ExtraProperties = importExportSettingsLegacy212?.ExtraProperties,
                Smtp = CreateSmtp(importExportSettingsLegacy212?.Smtp),
                Version = UpgradeVersion
            };

            // Serialized with type names so the concrete 213 legacy classes are recorded in the
            // JSON, where the second rewrite can swap them.
            importConfigString = JsonConvert.SerializeObject(
                importExportSettingsLegacy213,
                Formatting.Indented, SerializationHelper.DefaultWithTypeNameHandling
            );
            
            // Reverse rewrite: the V213 dictionary maps the names just written as listed in
            // LegacyAssemblyFullyQualifiedNames212To213, again over the Storages section and each
            // storage's Source and StorageCredentials.
            configObject = GetConfigObject(importConfigString, LegacyAssemblyFullyQualifiedNames212To213.V213LegacyAssemblyFullyQualifiedNameDictionary);

           return JsonConvert.SerializeObject(
                configObject,
                Formatting.Indented, SerializationHelper.DefaultWithTypeNameHandling
            );
        }

        /// <summary>
        /// Chooses the 213 storage class from the vendor of the old StorageType, not from the JSON
        /// type name, and each arm passes the same five values. Example: a storage whose VendorType
        /// is Box becomes a BoxStorageLegacy213 with its Id, Name, credentials and source
        /// unchanged. Any vendor missing from this switch, including a newly added enum member,
        /// throws ArgumentOutOfRangeException naming StorageType, and that aborts the whole
        /// upgrade.
        /// </summary>
        private StorageLegacy213 CreateUpgradedStorage(StorageLegacy212 storageLegacy) =>
            storageLegacy.StorageType.VendorType switch
            {
                StorageVendorType.AmazonS3 => CreateStorageWithType<AmazonS3StorageLegacy213>(storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                StorageVendorType.OneDrive => CreateStorageWithType<OneDriveStorageLegacy213>(storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                StorageVendorType.Box => CreateStorageWithType<BoxStorageLegacy213>(storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                StorageVendorType.SmbCompatible => CreateStorageWithType<SmbCompatibleStorageLegacy213>(
                    storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                StorageVendorType.DellIsilon => CreateStorageWithType<DellIsilonStorageLegacy213>(storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                StorageVendorType.AzureFiles => CreateStorageWithType<AzureFilesStorageLegacy213>(storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                StorageVendorType.S3Compatible => CreateStorageWithType<S3CompatibleStorageLegacy213>(storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                StorageVendorType.AzureBlob => CreateStorageWithType<AzureBlobStorageLegacy213>(storageLegacy.Name,
                    storageLegacy.ScanConfig,
                    storageLegacy.Id,
                    storageLegacy.StorageCredentials,
                    storageLegacy.Source),

                _ => throw new ArgumentOutOfRangeException(nameof(StorageLegacy212.StorageType))
            };

        /// <summary>
        /// Builds T from the caller's values and a fresh ScanConfigLegacy213 that is copied field
        /// by field from the old scan config. The old nested objects are dereferenced without null
        /// checks, so the copy relies on them being non-null; the Legacy212 constructors create
        /// them when the JSON omits a section.
        /// </summary>
        private static StorageLegacy213 CreateStorageWithType<T>(string name,
            ScanConfigLegacy212 scanConfig,
            string storageId,
            StorageCredentialsLegacy213 storageCredentials,
            StorageSourceLegacy213 storageSource) where T : StorageLegacy213, new()
        {
            // ScanSchedules and DeepCdrConfig are assigned by reference, so the new storage shares
            // those instances with the old one. Every MoveRemediationStorageConfigLegacy213 takes
            // StorageId and UserId from its old counterpart and gets a null LocationId.
            // BlockedFileHandlingType is converted by an enum cast, which keeps the numeric value,
            // so the members of the two enums must match by value.
            var storage = new T
            {
                Id = storageId,
                Name = name,
                ScanConfig = new ScanConfigLegacy213
                {
                    MetaDefenderCoreId = scanConfig.MetaDefenderCoreId,
                    NewFilesScanConfig = new NewFilesScanConfigLegacy213
                    {
                        IsEnabled = scanConfig.NewFilesScanConfig.IsEnabled,
                        StartDate = scanConfig.NewFilesScanConfig.StartDate
                    },
                    ScanSchedules = scanConfig.ScanSchedules,
                    PostActionsScanConfig = new PostActionsScanConfigLegacy213
                    {
                        DeepCdrConfig = scanConfig.PostActionsScanConfig.DeepCdrConfig,
                        MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy213
                        {
                            ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy213
                            {
                                ShouldTreatFilesWithSensitiveDataAsBlocked =
                                    scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .ConfigurableBlockingStrategy
                                        .ShouldTreatFilesWithSensitiveDataAsBlocked,
                                ShouldTreatFilesWithVulnerabilitiesAsBlocked =
                                    scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .ConfigurableBlockingStrategy
                                        .ShouldTreatFilesWithVulnerabilitiesAsBlocked
                            },
                            BlockingStrategy = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockingStrategy,
                            AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy213
                            {
                                IsEnabled = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                    .AllowedFileRemediationConfig.IsEnabled,
                                MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy213
                                {
                                    StorageId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                                    UserId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .AllowedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                                    LocationId = null
                                }
                            },
                            SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy213
                            {
                                IsEnabled = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                    .SanitizedFileRemediationConfig.IsEnabled,
                                MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy213
                                {
                                    StorageId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                                    UserId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                                    LocationId = null
                                }
                            },
                            BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy213
                            {
                                IsEnabled = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                    .BlockedFileRemediationConfig.IsEnabled,
                                MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy213
                                {
                                    StorageId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                                    UserId = scanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                        .BlockedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                                    LocationId = null
                                },
                                BlockedFileHandlingType = (MoveDeleteRemediationHandlingType)scanConfig.PostActionsScanConfig
                                    .MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType
                            }
                        }
                    }
                },
                Source = storageSource,
                StorageCredentials = storageCredentials
            };

            // File tagging is set only when the new storage's own StorageType, set up by T,
            // reports the Smb protocol; every other storage gets null, so the old
            // IsTaggingPostActionEnabled flag is dropped for it. This step follows the initializer
            // because it needs the constructed storage's StorageType.
            storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig =
                storage.StorageType.ProtocolType == StorageProtocolType.Smb ? CreateFileTaggingConfig(scanConfig.PostActionsScanConfig.IsTaggingPostActionEnabled) : null;

            return storage;
        }

        /// <summary>
        /// Starts from FileTaggingConfigLegacy213.CreateDefault and applies the single old on/off
        /// flag to the config and to every default tag. Example: false yields a config whose flag
        /// and tags are all disabled, and true enables every default tag.
        /// </summary>
        private static FileTaggingConfigLegacy213 CreateFileTaggingConfig(bool isFileTaggingEnabled)
        {
            var fileTaggingConfigLegacy213 = FileTaggingConfigLegacy213.CreateDefault();
            fileTaggingConfigLegacy213.IsTaggingPostActionEnabled = isFileTaggingEnabled;

            fileTaggingConfigLegacy213
                .FileTags
                .ForEach(fileTag => fileTag.IsEnabled = isFileTaggingEnabled);

            return fileTaggingConfigLegacy213;
        }

        /// <summary>
        /// Parses the text, then passes the Storages property to JObjectParser.ReplaceTypes with
        /// the given name dictionary. For each storage it runs the StoragePropertyTypesParser calls
        /// and then passes the Source and StorageCredentials type values to ReplacePropertyValue
        /// with the same dictionary. It returns the modified JObject. Only JsonReaderException is
        /// wrapped in ImportConfigUpgradeException; other exceptions propagate unchanged.
        /// </summary>
        private static JObject GetConfigObject(string configString, IDictionary<string, string> assemblies)
        {
            try
            {
                var jObject = JObjectParser.Parse(configString);

                var storages = JObjectParser.GetProperty(jObject, "Storages");

                JObjectParser.ReplaceTypes(storages, assemblies);

                // When storages is null, the per-storage pass is skipped.
                storages?.ForEach(current =>
                {
                    StoragePropertyTypesParser.ParseCredentialsTypes(current);
                    StoragePropertyTypesParser.ParseSourceTypes(current);

                    var sourcePropertyType = JObjectParser.GetPropertyType(current, "Source");
                    var credentialsPropertyType = JObjectParser.GetPropertyType(current, "StorageCredentials");

                    JObjectParser.ReplacePropertyValue(sourcePropertyType, assemblies);
                    JObjectParser.ReplacePropertyValue(credentialsPropertyType, assemblies);
                });

                return jObject;
            }
            catch (JsonReaderException e)
            {
                throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json",
                    e);
            }
        }
        
        /// <summary>
        /// Version stamped on every upgraded config, whatever the input carried.
        /// </summary>
        private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version213;

        /// <summary>
        /// Straight field copy; Url arrives already normalized by the init accessor of
        /// MetaDefenderCoreLegacy212, lower-cased and ending in one slash.
        /// </summary>
        private static MetaDefenderCoreLegacy213 CreateMetaDefenderCore(
            MetaDefenderCoreLegacy212 metaDefenderCoreLegacy212) => new()
        {
            Id = metaDefenderCoreLegacy212.Id,
            Ip = metaDefenderCoreLegacy212.Ip,
            Url = metaDefenderCoreLegacy212.Url,
            ApiKey = metaDefenderCoreLegacy212.ApiKey,
            Timeout = metaDefenderCoreLegacy212.Timeout,
            UserAgent = metaDefenderCoreLegacy212.UserAgent,
            WorkflowRule = metaDefenderCoreLegacy212.WorkflowRule
        };

        /// <summary>
        /// Returns null for a missing SMTP section. Every field is copied except EnableSsl, which
        /// becomes SecureSocketOption: true gives StartTls and false gives None.
        /// </summary>
        private static SmtpLegacy213? CreateSmtp(SmtpLegacy212? smtpLegacy212)
        {
            if (smtpLegacy212 is null)
                return null;

            return new SmtpLegacy213
            {
                Id = smtpLegacy212.Id,
                Host = smtpLegacy212.Host,
                BaseUrl = smtpLegacy212.BaseUrl,
                Port = smtpLegacy212.Port,
                SenderAddress = smtpLegacy212.SenderAddress,
                SenderName = smtpLegacy212.SenderName,
                Domain = smtpLegacy212.Domain,
                Username = smtpLegacy212.Username,
                Password = smtpLegacy212.Password,
                SecureSocketOption = smtpLegacy212.EnableSsl ? SecureSocketOption.StartTls : SecureSocketOption.None,
                IgnoreCertWarnings = smtpLegacy212.IgnoreCertWarnings,
                IsSmtpEnabled = smtpLegacy212.IsSmtpEnabled
            };
        }
    }
}
