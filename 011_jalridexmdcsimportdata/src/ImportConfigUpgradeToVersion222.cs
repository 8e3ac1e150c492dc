/*
 * Upgrades an import configuration given as JSON from the Legacy217 object shape to the Legacy222
 * shape and returns the result as JSON. UpgradeImportConfig deserializes the text once, hands each
 * top-level storage collection, the core pools, the MetaDefender cores, the email section and the
 * SMTP section to its own private builder, then serializes the assembled Legacy222 settings. Every
 * storage builder walks its input, rebuilds credentials and source field by field, keeps Id, Name
 * and storage type, and calls CreateScanConfig for the nested scan settings. The builders are
 * static, read only their argument and share no mutable state, so calls can happen in any order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Implements IImportConfigUpgrade with a single text-in, text-out method, so a caller needs
    /// neither the Legacy217 nor the Legacy222 types to run this step.
    /// </summary>
    public sealed class ImportConfigUpgradeToVersion222 : IImportConfigUpgrade
    {
        /// <summary>
        /// Written as the output Version in every upgrade, replacing whatever Version the input
        /// carried; being static readonly, it is read once when the class is first used and then
        /// shared by all calls.
        /// </summary>
        private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version222;

        /// <summary>
        /// Returns new JSON and leaves the input string untouched. Invalid JSON surfaces as
        /// ImportConfigUpgradeException from GetLegacyImportConfig, while a null on any path a
        /// builder dereferences surfaces as NullReferenceException, because nothing in this method
        /// catches it.
        /// </summary>
        public string UpgradeImportConfig(string importConfig)
        {
            // If the text deserializes to null, as the JSON literal null does, each ?. below
            // passes null on: ActivationKey becomes null, and GetUpgradedEmailNotificationsConfig
            // and CreateSmtpConfig return null through their own checks.
            ImportExportSettingsLegacy217 configLegacy217 = GetLegacyImportConfig(importConfig);

            // ActivationKey is the only value copied straight across; every collection and section
            // goes through a builder, and Version is set from UpgradeVersion instead of being read
            // from the input.
            var importExportSettingsLegacy222 = new ImportExportSettingsLegacy222
            {
                BoxStorages = CreateBoxStorages(configLegacy217?.BoxStorages),
                AmazonS3Storages = CreateAmazonS3Storages(configLegacy217?.AmazonS3Storages),
                S3CompatibleStorages = CreateS3CompatibleStorages(configLegacy217?.S3CompatibleStorages),
                OneDriveStorages = CreateOneDriveStorages(configLegacy217?.OneDriveStorages),
                AzureBlobStorages = CreateAzureBlobStorages(configLegacy217?.AzureBlobStorages),
                AzureFilesStorages = CreateAzureFilesStorages(configLegacy217?.AzureFilesStorages),
                DellIsilonStorages = CreateDellIsilonStorages(configLegacy217?.DellIsilonStorages),
                SmbStorages = CreateSmbStorages(configLegacy217?.SmbStorages),
                CorePools = CreateCorePools(configLegacy217?.CorePools),
                MetaDefenderCores = CreateMetaDefenderCores(configLegacy217?.MetaDefenderCores),
                ActivationKey = configLegacy217?.ActivationKey,
                EmailNotificationsConfig =
                    GetUpgradedEmailNotificationsConfig(configLegacy217?.EmailNotificationsConfig),
                Smtp = CreateSmtpConfig(configLegacy217?.Smtp),
                Version = UpgradeVersion
            };

            // Serialized with no custom settings, so member naming and any omission of nulls
            // follow whatever the Legacy222 types declare.
            return JsonConvert.SerializeObject(importExportSettingsLegacy222);
        }

        /// <summary>
        /// Builds one Legacy222 Box entry per Legacy217 entry, in the order ForEach visits them.
        /// The six credential fields and the three source fields are copied into new objects, while
        /// BoxStorageType is assigned without conversion.
        /// </summary>
        private static IEnumerable<BoxStorageImportRequestLegacy222> CreateBoxStorages(IEnumerable<BoxStorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            // Returning this filled List gives the caller a materialized collection that no longer
            // depends on the input enumerable.
            var boxStoragesImportRequests = new List<BoxStorageImportRequestLegacy222>();

            // IEnumerable has no built-in ForEach, so this is an extension method taking the
            // lambda; each call appends one converted entry to the list above.
            enumerableStoragesLegacy217.ForEach(o =>
            {
                // Credentials and source are dereferenced without null checks, so an entry whose
                // JSON sets either to null throws NullReferenceException; the same holds in every
                // storage builder below.
                BoxCredentialsLegacy217 boxCredentialsLegacy217 = o.BoxCredentials;
                BoxSourceLegacy217 boxSourceLegacy217 = o.BoxSource;
                BoxStorageType boxStorageType = o.BoxStorageType;

                // Id and Name come from the shared base request; ScanConfig is rebuilt by
                // CreateScanConfig, which accepts the entry through that base type.
                var boxStorageImportRequestLegacy222 = new BoxStorageImportRequestLegacy222
                {
                    BoxCredentials = new BoxCredentialsLegacy222
                    {
                        ClientId = boxCredentialsLegacy217.ClientId,
                        ClientSecret = boxCredentialsLegacy217.ClientSecret,
                        EnterpriseId = boxCredentialsLegacy217.EnterpriseId,
                        JwtPrivateKeyPassword = boxCredentialsLegacy217.JwtPrivateKeyPassword,
                        JwtPublicKeyId = boxCredentialsLegacy217.JwtPublicKeyId,
                        PrivateKey = boxCredentialsLegacy217.PrivateKey
                    },
                    BoxSource = new BoxSourceLegacy222 {FolderPath = boxSourceLegacy217.FolderPath, UserId = boxSourceLegacy217.UserId, UserName = boxSourceLegacy217.UserName},
                    BoxStorageType = boxStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                boxStoragesImportRequests.Add(boxStorageImportRequestLegacy222);
            });

            // With an input that has no entries, the lambda never runs and an empty list is
            // returned.
            return boxStoragesImportRequests;
        }

        /// <summary>
        /// Follows the CreateBoxStorages pattern for Amazon S3 entries, copying the five credential
        /// fields, UseIamRole and ServiceUrl among them, plus BucketName and FolderLocation into
        /// new Legacy222 objects.
        /// </summary>
        private static IEnumerable<AmazonS3StorageImportRequestLegacy222> CreateAmazonS3Storages(
            IEnumerable<AmazonS3StorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            var amazonS3StoragesImportRequests = new List<AmazonS3StorageImportRequestLegacy222>();

            enumerableStoragesLegacy217.ForEach(o =>
            {
                // Like the Box builder, this reads credentials and source without null checks
                // before building the new objects.
                AmazonS3CredentialsLegacy217 amazonS3CredentialsLegacy217 = o.AmazonS3Credentials;
                AmazonS3SourceLegacy217 amazonS3SourceLegacy217 = o.AmazonS3Source;
                AmazonS3StorageType amazonS3StorageType = o.AmazonS3StorageType;

                var amazonS3StorageImportRequestLegacy222 = new AmazonS3StorageImportRequestLegacy222
                {
                    AmazonS3Credentials = new AmazonS3CredentialsLegacy222
                    {
                        AccessKeyId = amazonS3CredentialsLegacy217.AccessKeyId,
                        RegionEndpoint = amazonS3CredentialsLegacy217.RegionEndpoint,
                        SecretAccessKey = amazonS3CredentialsLegacy217.SecretAccessKey,
                        ServiceUrl = amazonS3CredentialsLegacy217.ServiceUrl,
                        UseIamRole = amazonS3CredentialsLegacy217.UseIamRole
                    },
                    AmazonS3Source = new AmazonS3SourceLegacy222
                    {
                        BucketName = amazonS3SourceLegacy217.BucketName,
                        FolderLocation = amazonS3SourceLegacy217.FolderLocation
                    },
                    AmazonS3StorageType = amazonS3StorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                amazonS3StoragesImportRequests.Add(amazonS3StorageImportRequestLegacy222);
            });

            return amazonS3StoragesImportRequests;
        }

        /// <summary>
        /// S3-compatible entries use the Amazon S3 credential and source types in both formats, so
        /// the mapping matches CreateAmazonS3Storages and only the request type, its property names
        /// and the storage type differ.
        /// </summary>
        private static IEnumerable<S3CompatibleStorageImportRequestLegacy222> CreateS3CompatibleStorages(
            IEnumerable<S3CompatibleStorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            var amazonS3StoragesImportRequests = new List<S3CompatibleStorageImportRequestLegacy222>();

            enumerableStoragesLegacy217.ForEach(o =>
            {
                AmazonS3CredentialsLegacy217 amazonS3CredentialsLegacy217 = o.S3CompatibleCredentials;
                AmazonS3SourceLegacy217 amazonS3SourceLegacy217 = o.S3CompatibleSource;
                S3CompatibleStorageType amazonS3StorageType = o.S3CompatibleStorageType;

                var amazonS3StorageImportRequestLegacy222 = new S3CompatibleStorageImportRequestLegacy222
                {
                    S3CompatibleCredentials = new AmazonS3CredentialsLegacy222
                    {
                        AccessKeyId = amazonS3CredentialsLegacy217.AccessKeyId,
                        RegionEndpoint = amazonS3CredentialsLegacy217.RegionEndpoint,
                        SecretAccessKey = amazonS3CredentialsLegacy217.SecretAccessKey,
                        ServiceUrl = amazonS3CredentialsLegacy217.ServiceUrl,
                        UseIamRole = amazonS3CredentialsLegacy217.UseIamRole
                    },
                    S3CompatibleSource = new AmazonS3SourceLegacy222
                    {
                        BucketName = amazonS3SourceLegacy217.BucketName,
                        FolderLocation = amazonS3SourceLegacy217.FolderLocation
                    },
                    S3CompatibleStorageType = amazonS3StorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                amazonS3StoragesImportRequests.Add(amazonS3StorageImportRequestLegacy222);
            });

            return amazonS3StoragesImportRequests;
        }

        /// <summary>
        /// Converts OneDrive entries; the three tenant credential fields are copied unchanged, and
        /// the source carries only Group.
        /// </summary>
        private static IEnumerable<OneDriveStorageImportRequestLegacy222> CreateOneDriveStorages(
            IEnumerable<OneDriveStorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            var oneDriveStoragesImportRequests = new List<OneDriveStorageImportRequestLegacy222>();

            enumerableStoragesLegacy217.ForEach(o =>
            {
                OneDriveCredentialsLegacy217 oneDriveCredentialsLegacy217 = o.OneDriveCredentials;
                OneDriveSourceLegacy217 oneDriveSourceLegacy217 = o.OneDriveSource;
                OneDriveStorageType oneDriveStorageType = o.OneDriveStorageType;

                var oneDriveStorageImportRequestLegacy222 = new OneDriveStorageImportRequestLegacy222
                {
                    OneDriveCredentials = new OneDriveCredentialsLegacy222
                    {
                        ClientId = oneDriveCredentialsLegacy217.ClientId,
                        ClientSecret = oneDriveCredentialsLegacy217.ClientSecret,
                        TenantId = oneDriveCredentialsLegacy217.TenantId
                    },
                    OneDriveSource = new OneDriveSourceLegacy222 {Group = oneDriveSourceLegacy217.Group},
                    OneDriveStorageType = oneDriveStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                oneDriveStoragesImportRequests.Add(oneDriveStorageImportRequestLegacy222);
            });

            return oneDriveStoragesImportRequests;
        }

        /// <summary>
        /// Converts Azure Blob entries, copying tenant, client and storage account credentials and
        /// the container name into new Legacy222 objects.
        /// </summary>
        private static IEnumerable<AzureBlobStorageImportRequestLegacy222> CreateAzureBlobStorages(
            IEnumerable<AzureBlobStorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            var azureBlobStorageImportRequests = new List<AzureBlobStorageImportRequestLegacy222>();

            enumerableStoragesLegacy217.ForEach(o =>
            {
                AzureBlobCredentialsLegacy217 azureBlobCredentialsLegacy217 = o.AzureBlobCredentials;
                AzureBlobSourceLegacy217 azureBlobSourceLegacy217 = o.AzureBlobSource;
                AzureBlobStorageType azureBlobStorageType = o.AzureBlobStorageType;

                // The four credential fields have the same names in both formats, so each maps one
                // to one.
                var amazonS3StorageImportRequestLegacy222 = new AzureBlobStorageImportRequestLegacy222
                {
                    AzureBlobCredentials = new AzureBlobCredentialsLegacy222
                    {
                        ClientId = azureBlobCredentialsLegacy217.ClientId,
                        ClientSecret = azureBlobCredentialsLegacy217.ClientSecret,
                        StorageAccount = azureBlobCredentialsLegacy217.StorageAccount,
                        TenantId = azureBlobCredentialsLegacy217.TenantId
                    },
                    AzureBlobSource = new AzureBlobSourceLegacy222 {Container = azureBlobSourceLegacy217.Container},
                    AzureBlobStorageType = azureBlobStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                azureBlobStorageImportRequests.Add(amazonS3StorageImportRequestLegacy222);
            });

            return azureBlobStorageImportRequests;
        }

        /// <summary>
        /// Converts Azure Files entries, whose credentials and source are SMB types; the mapping of
        /// User, Password, Server and SharePath is the same as in CreateSmbStorages.
        /// </summary>
        private static IEnumerable<AzureFilesStorageImportRequestLegacy222> CreateAzureFilesStorages(
            IEnumerable<AzureFilesStorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            var azureFilesStorageImportRequests = new List<AzureFilesStorageImportRequestLegacy222>();

            enumerableStoragesLegacy217.ForEach(o =>
            {
                // Because these are SMB credentials, Password, Server and User map directly onto
                // SmbCredentialsLegacy222.
                SmbCredentialsLegacy217 smbCredentialsLegacy217 = o.AzureFilesCredentials;
                SmbSourceLegacy217 smbSourceLegacy217 = o.AzureFilesSource;
                AzureFilesStorageType storageType = o.AzureFilesStorageType;

                var storageImportRequestLegacy222 = new AzureFilesStorageImportRequestLegacy222
                {
                    AzureFilesCredentials = new SmbCredentialsLegacy222
                    {
                        Password = smbCredentialsLegacy217.Password,
                        Server = smbCredentialsLegacy217.Server,
                        User = smbCredentialsLegacy217.User
                    },
                    AzureFilesSource = new SmbSourceLegacy222 {SharePath = smbSourceLegacy217.SharePath},
                    AzureFilesStorageType = storageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                azureFilesStorageImportRequests.Add(storageImportRequestLegacy222);
            });

            return azureFilesStorageImportRequests;
        }

        /// <summary>
        /// Converts Dell Isilon entries with the same SMB mapping as CreateAzureFilesStorages,
        /// differing only in property names and storage type.
        /// </summary>
        private static IEnumerable<DellIsilonStorageImportRequestLegacy222> CreateDellIsilonStorages(
            IEnumerable<DellIsilonStorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            var dellIsilonStorageImportRequests = new List<DellIsilonStorageImportRequestLegacy222>();

            enumerableStoragesLegacy217.ForEach(o =>
            {
                SmbCredentialsLegacy217 smbCredentialsLegacy217 = o.DellIsilonCredentials;
                SmbSourceLegacy217 smbSourceLegacy217 = o.DellIsilonSource;
                DellIsilonStorageType storageType = o.DellIsilonStorageType;

                var storageImportRequestLegacy222 = new DellIsilonStorageImportRequestLegacy222
                {
                    DellIsilonCredentials = new SmbCredentialsLegacy222
                    {
                        Password = smbCredentialsLegacy217.Password,
                        Server = smbCredentialsLegacy217.Server,
                        User = smbCredentialsLegacy217.User
                    },
                    DellIsilonSource = new SmbSourceLegacy222 {SharePath = smbSourceLegacy217.SharePath},
                    DellIsilonStorageType = storageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                dellIsilonStorageImportRequests.Add(storageImportRequestLegacy222);
            });

            return dellIsilonStorageImportRequests;
        }

        /// <summary>
        /// Converts plain SMB entries; the storage type here is read from SmbCompatibleStorageType.
        /// </summary>
        private static IEnumerable<SmbStorageImportRequestLegacy222> CreateSmbStorages(IEnumerable<SmbStorageImportRequestLegacy217> enumerableStoragesLegacy217)
        {
            var smbStorageImportRequests = new List<SmbStorageImportRequestLegacy222>();

            enumerableStoragesLegacy217.ForEach(o =>
            {
                SmbCredentialsLegacy217 smbCredentialsLegacy217 = o.SmbCredentials;
                SmbSourceLegacy217 smbSourceLegacy217 = o.SmbSource;
                SmbCompatibleStorageType storageType = o.SmbCompatibleStorageType;

                var storageImportRequestLegacy222 = new SmbStorageImportRequestLegacy222
                {
                    SmbCredentials = new SmbCredentialsLegacy222
                    {
                        Password = smbCredentialsLegacy217.Password,
                        Server = smbCredentialsLegacy217.Server,
                        User = smbCredentialsLegacy217.User
                    },
                    SmbSource = new SmbSourceLegacy222 {SharePath = smbSourceLegacy217.SharePath},
                    SmbCompatibleStorageType = storageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o)
                };

                smbStorageImportRequests.Add(storageImportRequestLegacy222);
            });

            return smbStorageImportRequests;
        }

        /// <summary>
        /// Rebuilds the nested scan settings of any storage entry as Legacy222 types; it takes the
        /// base request type so every storage builder can share it. Leaf flags, dates, ids and
        /// handling types are copied one by one, while FileTaggingConfig, DeepCdrConfig,
        /// BlockingStrategy, ScanSchedules and CorePoolId are assigned without conversion.
        /// KeepFolderStructure is set to false on all three move targets, allowed, sanitized and
        /// blocked, whatever the input holds. Every step of each property chain is dereferenced
        /// directly, so a null ScanConfig or any null nested section throws NullReferenceException.
        /// </summary>
        private static ScanConfigLegacy222 CreateScanConfig(StorageImportRequestLegacy217 storage) => new()
        {
            NewFilesScanConfig = new NewFilesScanConfigLegacy222
            {
                IsEnabled = storage.ScanConfig.NewFilesScanConfig.IsEnabled,
                StartDate = storage.ScanConfig.NewFilesScanConfig.StartDate
            },
            PostActionsScanConfig = new PostActionsScanConfigLegacy222
            {
                FileTaggingConfig = storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig,
                DeepCdrConfig = storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig,
                MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy222
                {
                    AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy222
                    {
                        IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .AllowedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy222
                        {
                            LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            KeepFolderStructure = false
                        }
                    },
                    SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy222
                    {
                        IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .SanitizedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy222
                        {
                            LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            KeepFolderStructure = false
                        }
                    },
                    BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy222
                    {
                        BlockedFileHandlingType = storage.ScanConfig.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType,
                        IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy222
                        {
                            LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            KeepFolderStructure = false
                        }
                    },
                    ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy222
                    {
                        ShouldTreatFilesWithSensitiveDataAsBlocked = storage.ScanConfig.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithSensitiveDataAsBlocked,
                        ShouldTreatFilesWithVulnerabilitiesAsBlocked = storage.ScanConfig.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithVulnerabilitiesAsBlocked
                    },
                    BlockingStrategy = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig
                        .BlockingStrategy
                }
            },
            ScanSchedules = storage.ScanConfig.ScanSchedules,
            CorePoolId = storage.ScanConfig.CorePoolId
        };

        /// <summary>
        /// Copies only Id and Name of each core pool into a new Legacy222 pool, in the order
        /// ForEach visits them; an input with no pools gives an empty list.
        /// </summary>
        private static IEnumerable<CorePoolLegacy222> CreateCorePools(IEnumerable<CorePoolLegacy217> corePoolLegacy217List)
        {
            var corePooList = new List<CorePoolLegacy222>();

            corePoolLegacy217List.ForEach(m =>
            {
                var corePoolLegacy222 = new CorePoolLegacy222
                {
                    Id = m.Id,
                    Name = m.Name
                };

                corePooList.Add(corePoolLegacy222);
            });

            return corePooList;
        }

        /// <summary>
        /// Copies eight fields of each MetaDefender core into a new Legacy222 core. CorePoolId is
        /// copied as is, without checking that a pool with that Id exists in the pools output.
        /// </summary>
        private static IEnumerable<MetaDefenderCoreLegacy222> CreateMetaDefenderCores(
            IEnumerable<MetaDefenderCoreLegacy217> metaDefenderCoreLegacy217List)
        {
            var metaDefenderCores = new List<MetaDefenderCoreLegacy222>();

            metaDefenderCoreLegacy217List.ForEach(m =>
            {
                var metaDefenderCoreLegacy222 = new MetaDefenderCoreLegacy222
                {
                    Id = m.Id,
                    CorePoolId = m.CorePoolId,
                    Url = m.Url,
                    Ip = m.Ip,
                    ApiKey = m.ApiKey,
                    Timeout = m.Timeout,
                    UserAgent = m.UserAgent,
                    WorkflowRule = m.WorkflowRule
                };

                metaDefenderCores.Add(metaDefenderCoreLegacy222);
            });

            return metaDefenderCores;
        }

        /// <summary>
        /// Rebuilds the Id and the three notification sub-configs. Only the section itself is
        /// null-checked; when it is present, a null GeneratedReport, UserRequest or BlockedFile
        /// sub-config throws NullReferenceException.
        /// </summary>
        private static EmailNotificationsConfigLegacy222 GetUpgradedEmailNotificationsConfig(
            EmailNotificationsConfigLegacy217 emailNotificationsConfigLegacy217)
        {
            // An absent email section stays absent in the output rather than becoming an empty
            // one.
            if (emailNotificationsConfigLegacy217 == null)
            {
                return null;
            }

            return new EmailNotificationsConfigLegacy222
            {
                Id = emailNotificationsConfigLegacy217.Id,
                GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfigLegacy222
                {
                    IsEnabled = emailNotificationsConfigLegacy217.GeneratedReportNotificationsConfig.IsEnabled,
                    RecipientsType =
                        emailNotificationsConfigLegacy217.GeneratedReportNotificationsConfig.RecipientsType
                },
                UserRequestNotificationsConfig = new UserRequestNotificationsConfigLegacy222
                {
                    IsEnabled = emailNotificationsConfigLegacy217.UserRequestNotificationsConfig.IsEnabled
                },
                BlockedFileNotificationsConfig = new BlockedFileNotificationsConfigLegacy222
                {
                    RecipientsType = emailNotificationsConfigLegacy217.BlockedFileNotificationsConfig.RecipientsType,
                    IsEnabled = emailNotificationsConfigLegacy217.BlockedFileNotificationsConfig.IsEnabled
                }
            };
        }

        /// <summary>
        /// Sets twelve SMTP fields, Password included, on the new type. Example: a config with no
        /// Smtp key deserializes with Smtp null, this method returns null, and the upgraded
        /// settings carry Smtp null as well.
        /// </summary>
        private static SmtpLegacy222 CreateSmtpConfig(SmtpLegacy217 smtpLegacy217)
        {
            if (smtpLegacy217 == null)
            {
                return null;
            }

            return new SmtpLegacy222
            {
                Id = smtpLegacy217.Id,
                Host = smtpLegacy217.Host,
                BaseUrl = smtpLegacy217.BaseUrl,
                Username = smtpLegacy217.Username,
                Port = smtpLegacy217.Port,
                SenderAddress = smtpLegacy217.SenderAddress,
                SenderName = smtpLegacy217.SenderName,
                Domain = smtpLegacy217.Domain,
                Password = smtpLegacy217.Password,
                SecureSocketOption = smtpLegacy217.SecureSocketOption,
                IgnoreCertWarnings = smtpLegacy217.IgnoreCertWarnings,
                IsSmtpEnabled = smtpLegacy217.IsSmtpEnabled
            };
        }

        /// <summary>
        /// Uses Json.NET defaults, so JSON properties with no matching DataMember are skipped and
        /// members absent from the JSON keep their initial values, such as the new() storage types.
        /// </summary>
        private static ImportExportSettingsLegacy217 GetLegacyImportConfig(string configString)
        {
            try
            {
                return JsonConvert.DeserializeObject<ImportExportSettingsLegacy217>(configString);
            }
            catch (JsonException e)
            {
                // JsonReaderException and JsonSerializationException both derive from
                // JsonException, so malformed text and type mismatches both end up here, with the
                // original kept as the inner exception.
                throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json",
                    e);
            }
        }
    }
}
