/*
 * Converts an import configuration JSON string from the Legacy213 shape into the Legacy214 shape
 * and returns the new JSON. UpgradeImportConfig first has GetConfigObject rewrite type names in
 * the raw JSON so that type-aware deserialization can build the concrete Legacy213 storage, source
 * and credentials classes. It then maps each part into its Legacy214 counterpart. Each legacy core
 * becomes a new core with its own newly generated core pool. Each storage's scan config is linked
 * to the pool of the core it used, or to one shared default pool that is created only when needed.
 * The core-pool list is shared and grows while storages are mapped, so pools must be built before
 * storages, and the core list must stay materialized so that the pool ids written into it are
 * kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Holds no instance state; every helper is static and works only on its arguments, so one
    /// instance can serve any number of calls.
    /// </summary>
    public sealed class ImportConfigUpgradeToVersion214 : IImportConfigUpgrade
    {
        /// <summary>
        /// Written to the Version of every upgraded config; nothing else in the upgrade reads it.
        /// </summary>
        private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version214;
        /// <summary>
        /// Used both as the display name and as the lookup key for the fallback pool.
        /// GetDefaultCorePoolId searches by this name before creating a pool, so all storages
        /// without a matching core share one pool. Generated pool names always end in a number, so
        /// they never match this name.
        /// </summary>
        private const string DefaultCorePoolName = "Default Imported MetaDefender Core Pool";

        /// <summary>
        /// Takes the raw import JSON and returns the upgraded JSON. Invalid JSON comes out as
        /// ImportConfigUpgradeException from GetConfigObject. Other failures, such as a storage
        /// whose concrete class does not match its vendor, propagate unchanged.
        /// </summary>
        public string UpgradeImportConfig(string importConfigString)
        {
            // Type names are rewritten through the dictionary before deserializing, because the
            // deserialization below uses type-name handling and must resolve the concrete storage,
            // source and credentials classes.
            var configObject = GetConfigObject(importConfigString, LegacyAssemblyFullyQualifiedNames213To214.V213LegacyAssemblyFullyQualifiedNameDictionary);
            importConfigString = JsonConvert.SerializeObject(configObject);
            // The null-conditional accesses below treat a missing settings object, a missing core
            // list or a missing storage list as absent instead of failing here.
            var importConfigLegacy213 = JsonConvert.DeserializeObject<ImportExportSettingsLegacy213>(importConfigString, SerializationHelper.DefaultWithTypeNameHandling);


            // ToList is required. CreateCorePools writes CorePoolId onto these objects, and a
            // deferred Select would build fresh core objects on every enumeration, losing those
            // ids before the storages and the output read them. The value is null when the legacy
            // config has no cores.
            var metaDefenderCoreLegacies = importConfigLegacy213?.MetaDefenderCores?.Select(CreateMetaDefenderCore).ToList();

            // Must run before any storage mapping, because GetCorePoolIdCorrespondingToStorage
            // reads the CorePoolId that this call assigns to each core.
            var corePools = CreateCorePools(metaDefenderCoreLegacies);

            // Storages are grouped by casting StorageType.VendorType to StorageVendorType; a
            // storage matching none of the eight vendors is dropped. Member initializers run in
            // written order, so every storage mapper runs before CorePools is assigned. Because
            // corePools is the same list object, a default pool added during mapping still appears
            // in the output. ActivationKey and EmailNotificationsConfig come from the legacy extra
            // properties rather than typed fields.
            var importConfigLegacy = new ImportExportSettingsLegacy214
            {
                BoxStorages = CreateBoxStorages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.Box), metaDefenderCoreLegacies, corePools),
                AmazonS3Storages = CreateAmazonS3Storages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.AmazonS3), metaDefenderCoreLegacies, corePools),
                S3CompatibleStorages = CreateS3CompatibleStorages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.S3Compatible), metaDefenderCoreLegacies, corePools),
                OneDriveStorages = CreateOneDriveStorages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.OneDrive), metaDefenderCoreLegacies, corePools),
                AzureBlobStorages = CreateAzureBlobStorages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.AzureBlob), metaDefenderCoreLegacies, corePools),
                AzureFilesStorages = CreateAzureFilesStorages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.AzureFiles), metaDefenderCoreLegacies, corePools),
                DellIsilonStorages = CreateDellIsilonStorages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.DellIsilon), metaDefenderCoreLegacies, corePools),
                SmbStorages = CreateSmbStorages(importConfigLegacy213?.Storages?.Where(o => (StorageVendorType)o.StorageType.VendorType == StorageVendorType.SmbCompatible), metaDefenderCoreLegacies, corePools),
                CorePools = corePools,
                MetaDefenderCores = metaDefenderCoreLegacies,
                ActivationKey = GetValueFromExtraProperty<string>(importConfigLegacy213, "ActivationKey"),
                EmailNotificationsConfig =
                    GetValueFromExtraProperty<EmailNotificationsConfigLegacy214>(importConfigLegacy213, "EmailNotificationsConfig"),
                Smtp = GetSmtpConfig(importConfigLegacy213?.Smtp),
                Version = UpgradeVersion
            };

            // Serialized without the type-name settings that were passed for deserialization.
            return JsonConvert.SerializeObject(importConfigLegacy);
        }

        /// <summary>
        /// Maps SmbCompatible storages into new request objects, in input order. Each element must
        /// really be a SmbCompatibleStorageLegacy213 with SmbCredentialsLegacy213 and
        /// SmbSourceLegacy213 parts, or the casts throw InvalidCastException.
        /// </summary>
        private static IEnumerable<SmbStorageImportRequestLegacy214> CreateSmbStorages(
        IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
        IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
        ICollection<CorePoolLegacy214> corePools)
        {
            var smbStorageImportRequests = new List<SmbStorageImportRequestLegacy214>();

            // Building each scan config may append the shared default pool to corePools, so this
            // loop changes the shared pool list as it runs.
            enumerableStoragesLegacy213.ForEach(o =>
            {
                // VendorType has already chosen this group, so the cast depends on deserialization
                // having produced the matching concrete class through the rewritten type names.
                var storageLegacy = (SmbCompatibleStorageLegacy213)o;
                var storageCredentialsLegacy = (SmbCredentialsLegacy213)storageLegacy.StorageCredentials;
                var sourceLegacy = (SmbSourceLegacy213)storageLegacy.Source;
                var smbCompatibleStorageType = (SmbCompatibleStorageType)storageLegacy.StorageType;

                // The legacy Id and Name are carried over unchanged, so references to this storage
                // by id elsewhere in the config keep pointing at it.
                var smbStorageImportRequest = new SmbStorageImportRequestLegacy214
                {
                    SmbCredentials = new SmbCredentialsLegacy214
                    {
                        Password = storageCredentialsLegacy.Password,
                        Server = storageCredentialsLegacy.Server,
                        User = storageCredentialsLegacy.User
                    },
                    SmbSource = new SmbSourceLegacy214
                    {
                        SharePath = sourceLegacy.SharePath
                    },
                    SmbCompatibleStorageType = smbCompatibleStorageType,
                    Id = storageLegacy.Id,
                    Name = storageLegacy.Name,
                    ScanConfig = CreateScanConfig(storageLegacy, metaDefenderCores, corePools)
                };

                smbStorageImportRequests.Add(smbStorageImportRequest);
            });

            return smbStorageImportRequests;
        }

        /// <summary>
        /// Rebuilds the scan config field by field. Only FileTaggingConfig is null-checked.
        /// ScanConfig, NewFilesScanConfig, PostActionsScanConfig, MoveDeleteRemediationConfig, its
        /// three remediation configs with their MoveRemediationStorageConfig, and
        /// ConfigurableBlockingStrategy are dereferenced directly and must be present, or a
        /// NullReferenceException follows. DeepCdrConfig, BlockingStrategy and ScanSchedules are
        /// assigned as they are. CorePoolId is resolved last and may add the default pool to
        /// corePools.
        /// </summary>
        private static ScanConfigLegacy214 CreateScanConfig(StorageLegacy213 storage, IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores, ICollection<CorePoolLegacy214> corePools) =>
            new ScanConfigLegacy214
            {
                NewFilesScanConfig =
                    new NewFilesScanConfigLegacy214
                    {
                        IsEnabled = storage.ScanConfig.NewFilesScanConfig.IsEnabled,
                        StartDate = storage.ScanConfig.NewFilesScanConfig.StartDate
                    },
                PostActionsScanConfig = new PostActionsScanConfigLegacy214
                {
                    FileTaggingConfig =
                        storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig is null
                            ? null
                            : new FileTaggingConfig
                            {
                                FileTags = storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig.FileTags,
                                IsTaggingPostActionEnabled = storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig.IsTaggingPostActionEnabled
                            },
                    DeepCdrConfig = storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig,
                    MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy214
                    {
                        AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy214
                        {
                            IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.IsEnabled,
                            MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy214
                            {
                                LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                                StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                                UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.UserId
                            }
                        },
                        SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy214
                        {
                            IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.IsEnabled,
                            MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy214
                            {
                                LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                                StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                                UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.UserId
                            }
                        },
                        BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy214
                        {
                            BlockedFileHandlingType = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType,
                            IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.IsEnabled,
                            MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy214
                            {
                                LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                                StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                                UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.UserId
                            }
                        },
                        ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy214
                        {
                            ShouldTreatFilesWithSensitiveDataAsBlocked = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
                            ShouldTreatFilesWithVulnerabilitiesAsBlocked = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked
                        },
                        BlockingStrategy = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockingStrategy
                    }
                },
                ScanSchedules = storage.ScanConfig.ScanSchedules,
                CorePoolId = GetCorePoolIdCorrespondingToStorage(storage, metaDefenderCores, corePools)
            };

        /// <summary>
        /// Same mapping as CreateSmbStorages, for DellIsilon storages. These reuse the SMB
        /// credentials and source classes, so the request carries SmbCredentialsLegacy214 and
        /// SmbSourceLegacy214 under DellIsilon-named properties, and the casts throw if the parts
        /// are of any other class.
        /// </summary>
        private static IEnumerable<DellIsilonStorageImportRequestLegacy214> CreateDellIsilonStorages(
        IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
        IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
        ICollection<CorePoolLegacy214> corePools)
        {
            var dellIsilonStorageImportRequests = new List<DellIsilonStorageImportRequestLegacy214>();

            enumerableStoragesLegacy213.ForEach(o =>
            {
                var storageLegacy = (DellIsilonStorageLegacy213)o;
                var storageCredentialsLegacy = (SmbCredentialsLegacy213)storageLegacy.StorageCredentials;
                var sourceLegacy = (SmbSourceLegacy213)storageLegacy.Source;
                var dellIsilonStorageType = (DellIsilonStorageType)storageLegacy.StorageType;

                var dellIsilonStorageImportRequest = new DellIsilonStorageImportRequestLegacy214
                {
                    DellIsilonCredentials = new SmbCredentialsLegacy214
                    {
                        Password = storageCredentialsLegacy.Password,
                        Server = storageCredentialsLegacy.Server,
                        User = storageCredentialsLegacy.User
                    },
                    DellIsilonSource = new SmbSourceLegacy214
                    {
                        SharePath = sourceLegacy.SharePath
                    },
                    DellIsilonStorageType = dellIsilonStorageType,
                    Id = storageLegacy.Id,
                    Name = storageLegacy.Name,
                    ScanConfig = CreateScanConfig(storageLegacy, metaDefenderCores, corePools)
                };

                dellIsilonStorageImportRequests.Add(dellIsilonStorageImportRequest);
            });

            return dellIsilonStorageImportRequests;
        }

        /// <summary>
        /// Same mapping as CreateSmbStorages, for AzureFiles storages. These also use the SMB
        /// credentials and source classes, so server, user, password and share path are copied in
        /// the same way.
        /// </summary>
        private static IEnumerable<AzureFilesStorageImportRequestLegacy214> CreateAzureFilesStorages(
        IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
        IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
        ICollection<CorePoolLegacy214> corePools)
        {
            var azureFilesStorageImportRequests = new List<AzureFilesStorageImportRequestLegacy214>();

            enumerableStoragesLegacy213.ForEach(o =>
            {
                var storageLegacy = (AzureFilesStorageLegacy213)o;
                var storageCredentialsLegacy = (SmbCredentialsLegacy213)storageLegacy.StorageCredentials;
                var sourceLegacy = (SmbSourceLegacy213)storageLegacy.Source;
                var azureFilesStorageType = (AzureFilesStorageType)storageLegacy.StorageType;

                var azureFilesStorageImportRequest = new AzureFilesStorageImportRequestLegacy214
                {
                    AzureFilesCredentials = new SmbCredentialsLegacy214
                    {
                        Password = storageCredentialsLegacy.Password,
                        Server = storageCredentialsLegacy.Server,
                        User = storageCredentialsLegacy.User
                    },
                    AzureFilesSource = new SmbSourceLegacy214
                    {
                        SharePath = sourceLegacy.SharePath
                    },
                    AzureFilesStorageType = azureFilesStorageType,
                    Id = storageLegacy.Id,
                    Name = storageLegacy.Name,
                    ScanConfig = CreateScanConfig(storageLegacy, metaDefenderCores, corePools)
                };

                azureFilesStorageImportRequests.Add(azureFilesStorageImportRequest);
            });

            return azureFilesStorageImportRequests;
        }

        /// <summary>
        /// Maps AzureBlob storages. The credentials copy client id, client secret, storage account
        /// and tenant id, and the source is a single container. Each part must be of the AzureBlob
        /// legacy class, or the casts throw.
        /// </summary>
        private static IEnumerable<AzureBlobStorageImportRequestLegacy214> CreateAzureBlobStorages(
        IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
        IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
        ICollection<CorePoolLegacy214> corePools)
        {
            var azureBlobStorageImportRequests = new List<AzureBlobStorageImportRequestLegacy214>();

            enumerableStoragesLegacy213.ForEach(o =>
            {
                var storageLegacy = (AzureBlobStorageLegacy213)o;
                var credentialsLegacy = (AzureBlobCredentialsLegacy213)storageLegacy.StorageCredentials;
                var sourceLegacy = (AzureBlobSourceLegacy213)storageLegacy.Source;
                var azureBlobStorageType = (AzureBlobStorageType)storageLegacy.StorageType;

                var azureBlobStorageImportRequest = new AzureBlobStorageImportRequestLegacy214
                {
                    AzureBlobCredentials = new AzureBlobCredentialsLegacy214
                    {
                        ClientId = credentialsLegacy.ClientId,
                        ClientSecret = credentialsLegacy.ClientSecret,
                        StorageAccount = credentialsLegacy.StorageAccount,
                        TenantId = credentialsLegacy.TenantId
                    },
                    AzureBlobSource = new AzureBlobSourceLegacy214
                    {
                        Container = sourceLegacy.Container
                    },
                    AzureBlobStorageType = azureBlobStorageType,
                    Id = storageLegacy.Id,
                    Name = storageLegacy.Name,
                    ScanConfig = CreateScanConfig(storageLegacy, metaDefenderCores, corePools)
                };

                azureBlobStorageImportRequests.Add(azureBlobStorageImportRequest);
            });

            return azureBlobStorageImportRequests;
        }

        /// <summary>
        /// Maps OneDrive storages. The credentials copy client id, client secret and tenant id, and
        /// the source holds only the group. Each part must be of the OneDrive legacy class, or the
        /// casts throw.
        /// </summary>
        private static IEnumerable<OneDriveStorageImportRequestLegacy214> CreateOneDriveStorages(
        IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
        IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
        ICollection<CorePoolLegacy214> corePools)
        {
            var oneDriveStoragesImportRequests = new List<OneDriveStorageImportRequestLegacy214>();

            enumerableStoragesLegacy213.ForEach(o =>
            {
                var storageLegacy = (OneDriveStorageLegacy213)o;
                var credentialsLegacy = (OneDriveCredentialsLegacy213)storageLegacy.StorageCredentials;
                var sourceLegacy = (OneDriveSourceLegacy213)storageLegacy.Source;
                var oneDriveStorageType = (OneDriveStorageType)storageLegacy.StorageType;

                var oneDriveStorageImportRequest = new OneDriveStorageImportRequestLegacy214
                {
                    OneDriveCredentials = new OneDriveCredentialsLegacy214
                    {
                        ClientId = credentialsLegacy.ClientId,
                        ClientSecret = credentialsLegacy.ClientSecret,
                        TenantId = credentialsLegacy.TenantId
                    },
                    OneDriveSource = new OneDriveSourceLegacy214
                    {
                        Group = sourceLegacy.Group
                    },
                    OneDriveStorageType = oneDriveStorageType,
                    Id = storageLegacy.Id,
                    Name = storageLegacy.Name,
                    ScanConfig = CreateScanConfig(storageLegacy, metaDefenderCores, corePools)
                };

                oneDriveStoragesImportRequests.Add(oneDriveStorageImportRequest);
            });

            return oneDriveStoragesImportRequests;
        }

        /// <summary>
        /// Maps AmazonS3 storages. All five credential fields are copied, including UseIamRole and
        /// ServiceUrl, along with bucket name and folder location.
        /// </summary>
        private static IEnumerable<AmazonS3StorageImportRequestLegacy214> CreateAmazonS3Storages(
        IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
        IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
        ICollection<CorePoolLegacy214> corePools)
        {
            var amazonS3StoragesImportRequests = new List<AmazonS3StorageImportRequestLegacy214>();

            enumerableStoragesLegacy213.ForEach(o =>
            {
                var storageLegacy = (AmazonS3StorageLegacy213)o;
                var credentialsLegacy = (AmazonS3CredentialsLegacy213)storageLegacy.StorageCredentials;
                var sourceLegacy = (AmazonS3SourceLegacy213)storageLegacy.Source;
                var amazonS3StorageType = (AmazonS3StorageType)storageLegacy.StorageType;

                var s3CompatibleStorageImportRequest = new AmazonS3StorageImportRequestLegacy214
                {
                    AmazonS3Credentials = new AmazonS3CredentialsLegacy214
                    {
                        AccessKeyId = credentialsLegacy.AccessKeyId,
                        RegionEndpoint = credentialsLegacy.RegionEndpoint,
                        SecretAccessKey = credentialsLegacy.SecretAccessKey,
                        ServiceUrl = credentialsLegacy.ServiceUrl,
                        UseIamRole = credentialsLegacy.UseIamRole
                    },
                    AmazonS3Source = new AmazonS3SourceLegacy214
                    {
                        BucketName = sourceLegacy.BucketName,
                        FolderLocation = sourceLegacy.FolderLocation
                    },
                    AmazonS3StorageType = amazonS3StorageType,
                    Id = storageLegacy.Id,
                    Name = storageLegacy.Name,
                    ScanConfig = CreateScanConfig(storageLegacy, metaDefenderCores, corePools)
                };

                amazonS3StoragesImportRequests.Add(s3CompatibleStorageImportRequest);
            });

            return amazonS3StoragesImportRequests;
        }
        
        /// <summary>
        /// Mirrors CreateAmazonS3Storages and reuses the AmazonS3 credentials and source classes in
        /// both shapes. Only the storage class, the request class and the storage type differ, so
        /// an S3Compatible storage whose parts are not the AmazonS3 legacy classes fails at the
        /// casts.
        /// </summary>
        private static IEnumerable<S3CompatibleStorageImportRequestLegacy214> CreateS3CompatibleStorages(
        IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
        IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
        ICollection<CorePoolLegacy214> corePools)
        {
            var amazonS3StoragesImportRequests = new List<S3CompatibleStorageImportRequestLegacy214>();

            enumerableStoragesLegacy213.ForEach(o =>
            {
                var storageLegacy = (S3CompatibleStorageLegacy213)o;
                var credentialsLegacy = (AmazonS3CredentialsLegacy213)storageLegacy.StorageCredentials;
                var sourceLegacy = (AmazonS3SourceLegacy213)storageLegacy.Source;
                var s3CompatibleStorageType = (S3CompatibleStorageType)storageLegacy.StorageType;

                var s3CompatibleStorageImportRequest = new S3CompatibleStorageImportRequestLegacy214
                {
                    S3CompatibleCredentials = new AmazonS3CredentialsLegacy214
                    {
                        AccessKeyId = credentialsLegacy.AccessKeyId,
                        RegionEndpoint = credentialsLegacy.RegionEndpoint,
                        SecretAccessKey = credentialsLegacy.SecretAccessKey,
                        ServiceUrl = credentialsLegacy.ServiceUrl,
                        UseIamRole = credentialsLegacy.UseIamRole
                    },
                    S3CompatibleSource = new AmazonS3SourceLegacy214
                    {
                        BucketName = sourceLegacy.BucketName,
                        FolderLocation = sourceLegacy.FolderLocation
                    },
                    S3CompatibleStorageType = s3CompatibleStorageType,
                    Id = storageLegacy.Id,
                    Name = storageLegacy.Name,
                    ScanConfig = CreateScanConfig(storageLegacy, metaDefenderCores, corePools)
                };

                amazonS3StoragesImportRequests.Add(s3CompatibleStorageImportRequest);
            });

            return amazonS3StoragesImportRequests;
        }

        /// <summary>
        /// Maps Box storages. The credentials copy the client pair, enterprise id and JWT key
        /// material, and the source copies folder path plus user id and user name.
        /// </summary>
        private static IEnumerable<BoxStorageImportRequestLegacy214> CreateBoxStorages(
            IEnumerable<StorageLegacy213>? enumerableStoragesLegacy213,
            IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores,
            ICollection<CorePoolLegacy214> corePools)
        {
            var boxStoragesImportRequests = new List<BoxStorageImportRequestLegacy214>();

            enumerableStoragesLegacy213.ForEach(o =>
                {
                    var boxStorageLegacy = (BoxStorageLegacy213)o;
                    var boxCredentialsLegacy = (BoxCredentialsLegacy213)boxStorageLegacy.StorageCredentials;
                    var boxSourceLegacy = (BoxSourceLegacy213)boxStorageLegacy.Source;
                    var boxStorageType = (BoxStorageType)boxStorageLegacy.StorageType;

                    var boxStorageImportRequest = new BoxStorageImportRequestLegacy214
                    {
                        BoxCredentials = new BoxCredentialsLegacy214
                        {
                            ClientId = boxCredentialsLegacy.ClientId,
                            ClientSecret = boxCredentialsLegacy.ClientSecret,
                            EnterpriseId = boxCredentialsLegacy.EnterpriseId,
                            JwtPrivateKeyPassword = boxCredentialsLegacy.JwtPrivateKeyPassword,
                            JwtPublicKeyId = boxCredentialsLegacy.JwtPublicKeyId,
                            PrivateKey = boxCredentialsLegacy.PrivateKey,
                        },
                        BoxSource = new BoxSourceLegacy214
                        {
                            FolderPath = boxSourceLegacy.FolderPath,
                            UserId = boxSourceLegacy.UserId,
                            UserName = boxSourceLegacy.UserName,
                        },
                        BoxStorageType = boxStorageType,
                        Id = boxStorageLegacy.Id,
                        Name = boxStorageLegacy.Name,
                        ScanConfig = CreateScanConfig(boxStorageLegacy, metaDefenderCores, corePools)
                    };

                    boxStoragesImportRequests.Add(boxStorageImportRequest);
                }
            );

            return boxStoragesImportRequests;
        }

        /// <summary>
        /// Reads the value stored under propertyName in ExtraProperties and converts it to T by
        /// serializing it and deserializing that JSON as T. This turns a loosely typed value into
        /// the target model. SingleOrDefault throws if more than one entry has that key.
        /// </summary>
        private static T? GetValueFromExtraProperty<T>(ImportExportSettingsLegacy213? legacyImportConfig, string propertyName)
        {
            var propertyValueFromLegacyConfig =
                legacyImportConfig?.ExtraProperties?.SingleOrDefault(e => e.Key == propertyName).Value;

            // A null value serializes to the JSON literal null and deserializes back to
            // default(T), so a missing property gives null rather than an error.
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(propertyValueFromLegacyConfig));
        }

        /// <summary>
        /// Parses the raw config and rewrites type names in the Storages array, and in each
        /// storage's Source and StorageCredentials, using the given dictionary; it returns the
        /// modified tree. Only JsonReaderException is turned into ImportConfigUpgradeException; any
        /// other exception passes through.
        /// </summary>
        private static JObject GetConfigObject(string configString, IDictionary<string, string> assemblies)
        {
            try
            {
                var configObject = JObjectParser.Parse(configString);
                var storages = JObjectParser.GetProperty(configObject, "Storages");

                // Storage-level type names are replaced here; the nested source and credentials
                // types of each storage are handled in the loop below.
                JObjectParser.ReplaceTypes(storages, assemblies);

                // Without a Storages property there are no nested types to rewrite, so the parsed
                // object is returned as it stands.
                if (storages is null)
                {
                    return configObject;
                }

                storages.ForEach(current =>
                {
                    // Within each storage, the credentials and source types are parsed first. The
                    // Source and StorageCredentials type values are then mapped through the same
                    // dictionary used for the storages themselves.
                    StoragePropertyTypesParser.ParseCredentialsTypes(current);
                    StoragePropertyTypesParser.ParseSourceTypes(current);

                    var propertySourceType = JObjectParser.GetPropertyType(current, "Source");
                    JObjectParser.ReplacePropertyValue(propertySourceType, assemblies);
                    var propertyCredentialsType = JObjectParser.GetPropertyType(current, "StorageCredentials");
                    JObjectParser.ReplacePropertyValue(propertyCredentialsType, assemblies);
                });

                return configObject;
            }
            catch (JsonReaderException e)
            {
                // The original reader exception is kept as the inner exception, so its position
                // details stay available to callers.
                throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json", e);
            }
        }

        /// <summary>
        /// Copies the seven core fields one to one. CorePoolId is left unset here and filled in
        /// afterwards by CreateCorePools.
        /// </summary>
        private static MetaDefenderCoreLegacy214 CreateMetaDefenderCore(MetaDefenderCoreLegacy213 metaDefenderCoreLegacy213) =>
            new()
            {
                Id = metaDefenderCoreLegacy213.Id,
                Ip = metaDefenderCoreLegacy213.Ip,
                Url = metaDefenderCoreLegacy213.Url,
                ApiKey = metaDefenderCoreLegacy213.ApiKey,
                Timeout = metaDefenderCoreLegacy213.Timeout,
                UserAgent = metaDefenderCoreLegacy213.UserAgent,
                WorkflowRule = metaDefenderCoreLegacy213.WorkflowRule
            };

         /// <summary>
         /// Creates one pool per core, in core order, and writes that pool's id back onto the core,
         /// so each core owns exactly one pool. Ids are fresh ObjectId strings, so upgrading the
         /// same config twice gives different ids. A null or empty core list gives an empty pool
         /// list, to which the default pool may still be added later.
         /// </summary>
         private static IList<CorePoolLegacy214> CreateCorePools(IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores)
        {
            var corePools = new List<CorePoolLegacy214>();
            // Starts at 0 and is incremented before use, so names are 1-based: three cores get
            // pools ending in 1, 2 and 3.
            var corePoolId = 0;

            foreach (var metaDefenderCoreLegacy214 in metaDefenderCores ?? Enumerable.Empty<MetaDefenderCoreLegacy214>())
            {
                corePoolId++;
                var corePoolIdString = ObjectId.GenerateNewId().ToString();

                corePools.Add(new CorePoolLegacy214
                {
                    Id = corePoolIdString,
                    Name = $"Imported MetaDefender Core Pool {corePoolId}"
                });

                // This write is what later links storages to pools. It lasts only because the
                // caller passes a materialized list of cores.
                metaDefenderCoreLegacy214.CorePoolId = corePoolIdString;
            }

            // Returned as a mutable List so that GetDefaultCorePoolId can append to it during
            // storage mapping.
            return corePools;
        }

        /// <summary>
        /// Finds the core whose Id equals the storage's MetaDefenderCoreId and uses that core's
        /// pool; with no match or no core list, it uses the shared default pool. SingleOrDefault
        /// throws InvalidOperationException when two cores share that Id. Example: cores A and B
        /// own pools P1 and P2, so a storage pointing at B gets P2, and one pointing at an unknown
        /// id gets the default pool.
        /// </summary>
        private static string GetCorePoolIdCorrespondingToStorage(StorageLegacy213 storage,
            IEnumerable<MetaDefenderCoreLegacy214>? metaDefenderCores, ICollection<CorePoolLegacy214> corePools)
        {
            var metaDefenderCoreId = storage.ScanConfig.MetaDefenderCoreId;
            var metaDefenderCoreLegacy = metaDefenderCores?.SingleOrDefault(e => e.Id == metaDefenderCoreId);

            // CreateCorePools gives every core a non-blank CorePoolId, so the fallback is taken
            // only when no core matched.
            return !String.IsNullOrWhiteSpace(metaDefenderCoreLegacy?.CorePoolId)
                ? metaDefenderCoreLegacy.CorePoolId
                : GetDefaultCorePoolId(corePools);
        }

        /// <summary>
        /// Returns the id of the pool named DefaultCorePoolName. The pool is created and appended
        /// the first time it is needed, so at most one default pool exists per upgrade, and none
        /// exists if every storage matched a core.
        /// </summary>
        private static string GetDefaultCorePoolId(ICollection<CorePoolLegacy214> corePools)
        {
            var defaultCorePool = corePools.SingleOrDefault(e => e.Name == DefaultCorePoolName);

            if (defaultCorePool != null)
            {
                return defaultCorePool.Id;
            }

            defaultCorePool = new CorePoolLegacy214
            {
                Id = ObjectId.GenerateNewId().ToString(),
                Name = DefaultCorePoolName,
            };

            // Appending to the caller's collection is how the new pool reaches the output
            // CorePools; a read-only collection would throw NotSupportedException here.
            corePools.Add(defaultCorePool);

            return defaultCorePool.Id;
        }

        /// <summary>
        /// Returns null when the legacy config has no SMTP section, so the output Smtp is null too;
        /// otherwise it copies every field, including Password and IgnoreCertWarnings, one to one.
        /// </summary>
        private static SmtpLegacy214? GetSmtpConfig(SmtpLegacy213? smtpLegacy) =>
            smtpLegacy == null
                ? null
                : new SmtpLegacy214
                {
                    Id = smtpLegacy.Id,
                    Host = smtpLegacy.Host,
                    BaseUrl = smtpLegacy.BaseUrl,
                    Username = smtpLegacy.Username,
                    Port = smtpLegacy.Port,
                    SenderAddress = smtpLegacy.SenderAddress,
                    SenderName = smtpLegacy.SenderName,
                    Domain = smtpLegacy.Domain,
                    Password = smtpLegacy.Password,
                    SecureSocketOption = smtpLegacy.SecureSocketOption,
                    IgnoreCertWarnings = smtpLegacy.IgnoreCertWarnings,
                    IsSmtpEnabled = smtpLegacy.IsSmtpEnabled
                };
    }
}
