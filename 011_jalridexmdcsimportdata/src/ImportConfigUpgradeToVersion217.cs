/*
 * Upgrades an import/export configuration from the 214 legacy model to the 217 legacy model,
 * taking JSON text in and giving JSON text back. UpgradeImportConfig parses the text through
 * GetLegacyImportConfig, then builds every section of the 217 settings with a static helper: one
 * per storage provider, plus core pools, cores, email notifications and SMTP. Each storage helper
 * copies credentials, source, storage type, Id and Name, and hands the shared scan settings to
 * CreateScanConfig. The only shared state is the fixed upgrade version, stamped on the result just
 * before it is serialized, so calls do not depend on each other.
 */
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using System;
using System.Collections.Generic;

namespace jalridex.mdcs.import.data
{
    /// <summary>
    /// Holds no instance fields and every helper is static, so one instance can serve any number of
    /// upgrades without carrying anything from one call to the next.
    /// </summary>
    public sealed class ImportConfigUpgradeToVersion217 : IImportConfigUpgrade
    {
        /// <summary>
        /// Written into every upgraded config whatever Version the input carried; the Version read
        /// from the 214 JSON is never consulted, so an input already at a later version would still
        /// be stamped with this one.
        /// </summary>
        private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version217;

        /// <summary>
        /// Returns the upgraded config as JSON. Malformed JSON comes out as
        /// ImportConfigUpgradeException, but an unrecognised report recipients type leaves as an
        /// unwrapped ArgumentOutOfRangeException from the email mapping, so callers that want to
        /// handle both must catch both types.
        /// </summary>
        public string UpgradeImportConfig(string importConfigString)
        {
            // Newtonsoft returns null for input such as the JSON literal null; the ?. operators
            // below then hand null to every section builder, and the email and SMTP builders turn
            // that into absent sections while ActivationKey becomes null.
            var legacyImportConfig = GetLegacyImportConfig(importConfigString);
            // Every section is rebuilt into 217 types even where its fields did not change, so the
            // output graph holds no 214 objects; at this level ActivationKey is the only value
            // assigned straight across.
            var upgradedImportConfig = new ImportExportSettingsLegacy217
            {
                BoxStorages = CreateBoxStorages(legacyImportConfig?.BoxStorages),
                AmazonS3Storages = CreateAmazonS3Storages(legacyImportConfig?.AmazonS3Storages),
                S3CompatibleStorages = CreateS3CompatibleStorages(legacyImportConfig?.S3CompatibleStorages),
                OneDriveStorages = CreateOneDriveStorages(legacyImportConfig?.OneDriveStorages),
                AzureBlobStorages = CreateAzureBlobStorages(legacyImportConfig?.AzureBlobStorages),
                AzureFilesStorages = CreateAzureFilesStorages(legacyImportConfig?.AzureFilesStorages),
                DellIsilonStorages = CreateDellIsilonStorages(legacyImportConfig?.DellIsilonStorages),
                SmbStorages = CreateSmbStorages(legacyImportConfig?.SmbStorages),
                CorePools = CreateCorePools(legacyImportConfig?.CorePools),
                MetaDefenderCores = CreateMetaDefenderCores(legacyImportConfig?.MetaDefenderCores),
                ActivationKey = legacyImportConfig?.ActivationKey,
                EmailNotificationsConfig = GetUpgradedEmailNotificationsConfig(legacyImportConfig?.EmailNotificationsConfig),
                Smtp = CreateSmtpConfig(legacyImportConfig?.Smtp),
                Version = UpgradeVersion
            };
            // Serialized with default Newtonsoft settings, the same defaults used when reading;
            // the caller receives text rather than the settings object.
            return JsonConvert.SerializeObject(upgradedImportConfig);
        }

        /// <summary>
        /// Adds one 217 entry for each legacy Box entry that ForEach visits: two legacy entries
        /// with Ids a and b give a two-item list with Ids a and b, and an empty input gives an
        /// empty list.
        /// </summary>
        private static IEnumerable<BoxStorageImportRequestLegacy217> CreateBoxStorages(IEnumerable<BoxStorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var boxStoragesImportRequests = new List<BoxStorageImportRequestLegacy217>();
            // Credentials and source are dereferenced without null checks, so each entry must
            // carry both objects; only the storage type and ScanConfig get defaults from the
            // legacy classes when the JSON omits them.
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.BoxCredentials;
                var legacySource = o.BoxSource;
                var legacyStorageType = o.BoxStorageType;
                // Credentials, including the private key and its password, are copied field by
                // field into a new 217 object rather than reusing the legacy instance.
                var boxStoragesImportRequest = new BoxStorageImportRequestLegacy217
                {
                    BoxCredentials = new BoxCredentialsLegacy217()
                    {
                        ClientId = legacyCredentials.ClientId,
                        ClientSecret = legacyCredentials.ClientSecret,
                        EnterpriseId = legacyCredentials.EnterpriseId,
                        JwtPrivateKeyPassword = legacyCredentials.JwtPrivateKeyPassword,
                        JwtPublicKeyId = legacyCredentials.JwtPublicKeyId,
                        PrivateKey = legacyCredentials.PrivateKey
                    },
                    BoxSource = new BoxSourceLegacy217()
                    {
                        FolderPath = legacySource.FolderPath,
                        UserId = legacySource.UserId,
                        UserName = legacySource.UserName
                    },
                    BoxStorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                // The entry is only added after it is fully built, so a failure while mapping one
                // entry stops the whole upgrade rather than leaving a partial list behind.
                boxStoragesImportRequests.Add(boxStoragesImportRequest);
            });

            // Returned as a fully built list rather than a lazy sequence, so later enumeration by
            // the serializer does not run the mapping again.
            return boxStoragesImportRequests;
        }

        /// <summary>
        /// Copies Amazon S3 entries the same way as Box; all five credential fields, UseIamRole and
        /// ServiceUrl among them, pass through as they are, whichever way the entry authenticates.
        /// Bucket and folder form the whole source.
        /// </summary>
        private static IEnumerable<AmazonS3StorageImportRequestLegacy217> CreateAmazonS3Storages(IEnumerable<AmazonS3StorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var amazonS3StoragesImportRequests = new List<AmazonS3StorageImportRequestLegacy217>();
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.AmazonS3Credentials;
                var legacySource = o.AmazonS3Source;
                var legacyStorageType = o.AmazonS3StorageType;
                var amazonS3StoragesImportRequest = new AmazonS3StorageImportRequestLegacy217
                {
                    AmazonS3Credentials = new AmazonS3CredentialsLegacy217()
                    {
                        AccessKeyId = legacyCredentials.AccessKeyId,
                        RegionEndpoint = legacyCredentials.RegionEndpoint,
                        SecretAccessKey = legacyCredentials.SecretAccessKey,
                        ServiceUrl = legacyCredentials.ServiceUrl,
                        UseIamRole = legacyCredentials.UseIamRole
                    },
                    AmazonS3Source = new AmazonS3SourceLegacy217()
                    {
                        BucketName = legacySource.BucketName,
                        FolderLocation = legacySource.FolderLocation,
                    },
                    AmazonS3StorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                amazonS3StoragesImportRequests.Add(amazonS3StoragesImportRequest);
            });

            return amazonS3StoragesImportRequests;
        }

        /// <summary>
        /// S3-compatible entries reuse the 217 Amazon S3 credential and source types, so they carry
        /// the same five credential fields and bucket/folder pair; only the wrapper type and the
        /// property names differ. Each entry still needs both credentials and source to be present.
        /// </summary>
        private static IEnumerable<S3CompatibleStorageImportRequestLegacy217> CreateS3CompatibleStorages(IEnumerable<S3CompatibleStorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var amazonS3StoragesImportRequests = new List<S3CompatibleStorageImportRequestLegacy217>();
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.S3CompatibleCredentials;
                var legacySource = o.S3CompatibleSource;
                var legacyStorageType = o.S3CompatibleStorageType;
                var amazonS3StoragesImportRequest = new S3CompatibleStorageImportRequestLegacy217
                {
                    S3CompatibleCredentials = new AmazonS3CredentialsLegacy217()
                    {
                        AccessKeyId = legacyCredentials.AccessKeyId,
                        RegionEndpoint = legacyCredentials.RegionEndpoint,
                        SecretAccessKey = legacyCredentials.SecretAccessKey,
                        ServiceUrl = legacyCredentials.ServiceUrl,
                        UseIamRole = legacyCredentials.UseIamRole
                    },
                    S3CompatibleSource = new AmazonS3SourceLegacy217()
                    {
                        BucketName =legacySource.BucketName,
                        FolderLocation = legacySource.FolderLocation,
                    },
                    S3CompatibleStorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                amazonS3StoragesImportRequests.Add(amazonS3StoragesImportRequest);
            });

            return amazonS3StoragesImportRequests;
        }

        /// <summary>
        /// OneDrive entries carry ClientId, ClientSecret and TenantId as credentials and a source
        /// holding only Group; as with the other providers, both objects must be present in every
        /// legacy entry.
        /// </summary>
        private static IEnumerable<OneDriveStorageImportRequestLegacy217> CreateOneDriveStorages(IEnumerable<OneDriveStorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var oneDriveStoragesImportRequests = new List<OneDriveStorageImportRequestLegacy217>();
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.OneDriveCredentials;
                var legacySource = o.OneDriveSource;
                var legacyStorageType = o.OneDriveStorageType;
                var oneDriveStoragesImportRequest = new OneDriveStorageImportRequestLegacy217
                {
                    OneDriveCredentials = new OneDriveCredentialsLegacy217()
                    {
                        ClientId = legacyCredentials.ClientId,
                        ClientSecret = legacyCredentials.ClientSecret,
                        TenantId = legacyCredentials.TenantId
                    },
                    OneDriveSource = new OneDriveSourceLegacy217()
                    {
                        Group = legacySource.Group
                    },
                    OneDriveStorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                oneDriveStoragesImportRequests.Add(oneDriveStoragesImportRequest);
            });

            return oneDriveStoragesImportRequests;
        }

        /// <summary>
        /// Azure Blob credentials add StorageAccount to ClientId, ClientSecret and TenantId, and
        /// the source is a single Container; the same one-for-one mapping and presence requirement
        /// apply.
        /// </summary>
        private static IEnumerable<AzureBlobStorageImportRequestLegacy217> CreateAzureBlobStorages(IEnumerable<AzureBlobStorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var azureBlobStorageImportRequests = new List<AzureBlobStorageImportRequestLegacy217>();
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.AzureBlobCredentials;
                var legacySource = o.AzureBlobSource;
                var legacyStorageType = o.AzureBlobStorageType;
                var azureBlobStoragesImportRequest = new AzureBlobStorageImportRequestLegacy217
                {
                    AzureBlobCredentials = new AzureBlobCredentialsLegacy217()
                    {
                        ClientId = legacyCredentials.ClientId,
                        ClientSecret = legacyCredentials.ClientSecret,
                        StorageAccount = legacyCredentials.StorageAccount,
                        TenantId = legacyCredentials.TenantId
                    },
                    AzureBlobSource = new AzureBlobSourceLegacy217()
                    {
                        Container = legacySource.Container
                    },
                    AzureBlobStorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                azureBlobStorageImportRequests.Add(azureBlobStoragesImportRequest);
            });

            return azureBlobStorageImportRequests;
        }

        /// <summary>
        /// Azure Files entries use the SMB credential and source types in both models, so the
        /// mapping is just Server, User, Password and SharePath.
        /// </summary>
        private static IEnumerable<AzureFilesStorageImportRequestLegacy217> CreateAzureFilesStorages(IEnumerable<AzureFilesStorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var azureFilesStorageImportRequests = new List<AzureFilesStorageImportRequestLegacy217>();
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.AzureFilesCredentials;
                var legacySource = o.AzureFilesSource;
                var legacyStorageType = o.AzureFilesStorageType;
                var azureFilesStoragesImportRequest = new AzureFilesStorageImportRequestLegacy217
                {
                    AzureFilesCredentials = new SmbCredentialsLegacy217()
                    {
                        Password = legacyCredentials.Password,
                        Server = legacyCredentials.Server,
                        User = legacyCredentials.User
                    },
                    AzureFilesSource = new SmbSourceLegacy217()
                    {
                        SharePath = legacySource.SharePath
                    },
                    AzureFilesStorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                azureFilesStorageImportRequests.Add(azureFilesStoragesImportRequest);
            });

            return azureFilesStorageImportRequests;
        }

        /// <summary>
        /// Dell Isilon uses the same SMB-shaped mapping as Azure Files; only the wrapper type and
        /// the property names differ, so the two can be changed together.
        /// </summary>
        private static IEnumerable<DellIsilonStorageImportRequestLegacy217> CreateDellIsilonStorages(IEnumerable<DellIsilonStorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var dellIsilonStorageImportRequests = new List<DellIsilonStorageImportRequestLegacy217>();
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.DellIsilonCredentials;
                var legacySource = o.DellIsilonSource;
                var legacyStorageType = o.DellIsilonStorageType;
                var dellIsilonStoragesImportRequest = new DellIsilonStorageImportRequestLegacy217
                {
                    DellIsilonCredentials = new SmbCredentialsLegacy217()
                    {
                        Password = legacyCredentials.Password,
                        Server = legacyCredentials.Server,
                        User = legacyCredentials.User
                    },
                    DellIsilonSource = new SmbSourceLegacy217()
                    {
                        SharePath = legacySource.SharePath
                    },
                    DellIsilonStorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                dellIsilonStorageImportRequests.Add(dellIsilonStoragesImportRequest);
            });

            return dellIsilonStorageImportRequests;
        }

        /// <summary>
        /// Plain SMB storages; the type property is named SmbCompatibleStorageType on both sides,
        /// unlike the ProviderStorageType pattern of the other builders.
        /// </summary>
        private static IEnumerable<SmbStorageImportRequestLegacy217> CreateSmbStorages(IEnumerable<SmbStorageImportRequestLegacy214> enumerableStoragesLegacy214)
        {
            var smbStorageImportRequests = new List<SmbStorageImportRequestLegacy217>();
            enumerableStoragesLegacy214.ForEach(o =>
            {
                var legacyCredentials = o.SmbCredentials;
                var legacySource = o.SmbSource;
                var legacyStorageType = o.SmbCompatibleStorageType;
                var smbStoragesImportRequest = new SmbStorageImportRequestLegacy217
                {
                    SmbCredentials = new SmbCredentialsLegacy217()
                    {
                        Password = legacyCredentials.Password,
                        Server = legacyCredentials.Server,
                        User = legacyCredentials.User
                    },
                    SmbSource = new SmbSourceLegacy217()
                    {
                        SharePath = legacySource.SharePath
                    },
                    SmbCompatibleStorageType = legacyStorageType,
                    Id = o.Id,
                    Name = o.Name,
                    ScanConfig = CreateScanConfig(o),
                };

                smbStorageImportRequests.Add(smbStoragesImportRequest);
            });

            return smbStorageImportRequests;
        }

        /// <summary>
        /// Shared by every storage builder through the base type. New-files and move/delete
        /// remediation settings are rebuilt into 217 types field by field, while FileTaggingConfig,
        /// DeepCdrConfig, BlockingStrategy, ScanSchedules and CorePoolId are assigned as they are.
        /// Each nested level is read without a null check, so each must be present in the parsed
        /// input; only ScanConfig itself falls back to a default when the JSON omits it. The
        /// allowed, sanitized and blocked remediation blocks share one shape, except that only the
        /// blocked block also carries BlockedFileHandlingType.
        /// </summary>
        private static ScanConfigLegacy217 CreateScanConfig(StorageImportRequestLegacy214 storage) => new()
        {
            NewFilesScanConfig = new NewFilesScanConfigLegacy217
            {
                IsEnabled = storage.ScanConfig.NewFilesScanConfig.IsEnabled,
                StartDate = storage.ScanConfig.NewFilesScanConfig.StartDate
            },
            PostActionsScanConfig = new PostActionsScanConfigLegacy217
            {
                FileTaggingConfig = storage.ScanConfig.PostActionsScanConfig.FileTaggingConfig,
                DeepCdrConfig = storage.ScanConfig.PostActionsScanConfig.DeepCdrConfig,
                MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy217
                {
                    AllowedFileRemediationConfig = new()
                    {
                        IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new()
                        {
                            LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.AllowedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                        },
                    },
                    SanitizedFileRemediationConfig = new()
                    {
                        IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new()
                        {
                            LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.SanitizedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                        },
                    },
                    BlockedFileRemediationConfig = new()
                    {
                        BlockedFileHandlingType = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.BlockedFileHandlingType,
                        IsEnabled = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new()
                        {
                            LocationId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            StorageId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                        },
                    },
                    ConfigurableBlockingStrategy = new()
                    {
                        ShouldTreatFilesWithSensitiveDataAsBlocked = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithSensitiveDataAsBlocked,
                        ShouldTreatFilesWithVulnerabilitiesAsBlocked = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.ConfigurableBlockingStrategy.ShouldTreatFilesWithVulnerabilitiesAsBlocked,
                    },
                    BlockingStrategy = storage.ScanConfig.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockingStrategy,
                },
            },
            ScanSchedules = storage.ScanConfig.ScanSchedules,
            CorePoolId = storage.ScanConfig.CorePoolId,
        };

        /// <summary>
        /// Keeps only Id and Name for each pool. Because Ids are copied unchanged, CorePoolId
        /// values on cores and in storage scan configs still point at the same pools after the
        /// upgrade.
        /// </summary>
        private static IEnumerable<CorePoolLegacy217> CreateCorePools(IEnumerable<CorePoolLegacy214> corePoolLegacy214List)
        {
            var corePooList = new List<CorePoolLegacy217>();
            corePoolLegacy214List.ForEach(m =>
            {
                var corePool = new CorePoolLegacy217
                {
                    Id = m.Id,
                    Name = m.Name,
                };
                corePooList.Add(corePool);
            });

            return corePooList;
        }

        /// <summary>
        /// Copies eight fields per core one for one, ApiKey included; CorePoolId links each core to
        /// a pool built by CreateCorePools, and since both keep their Ids the link survives.
        /// </summary>
        private static IEnumerable<MetaDefenderCoreLegacy217> CreateMetaDefenderCores(IEnumerable<MetaDefenderCoreLegacy214> metaDefenderCoreLegacy214List)
        {
            var metaDefenderCores = new List<MetaDefenderCoreLegacy217>();
            metaDefenderCoreLegacy214List.ForEach(m =>
            {
                var metaDefenderCore = new MetaDefenderCoreLegacy217
                {
                    Id = m.Id,
                    CorePoolId = m.CorePoolId,
                    Url = m.Url,
                    Ip = m.Ip,
                    ApiKey = m.ApiKey,
                    Timeout = m.Timeout,
                    UserAgent = m.UserAgent,
                    WorkflowRule = m.WorkflowRule,
                };
                metaDefenderCores.Add(metaDefenderCore);
            });

            return metaDefenderCores;
        }

        /// <summary>
        /// Reshapes the flat 214 email settings into per-notification sub-configs. For example,
        /// IsReportGeneratedNotificationEnabled true with ReportRecipientsType OwnerOnly becomes a
        /// generated-report config with IsEnabled true and OwnerOnly, while AllUsers maps to
        /// AllRegisteredUsers. Any other recipients value throws ArgumentOutOfRangeException, which
        /// UpgradeImportConfig does not catch.
        /// </summary>
        private static EmailNotificationsConfigLegacy217 GetUpgradedEmailNotificationsConfig(EmailNotificationsConfigLegacy214 emailNotificationsConfigLegacy214)
        {
            // A missing section stays missing instead of being filled with defaults.
            if (emailNotificationsConfigLegacy214 == null)
                return null;
            // The blocked-file notification block has no 214 counterpart, so every upgraded config
            // gets it disabled with AllRegisteredUsers as recipients; Id and the user-request flag
            // carry over unchanged.
            var emailNotificationsConfig = new EmailNotificationsConfigLegacy217
            {
                Id = emailNotificationsConfigLegacy214.Id,
                GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfigLegacy217()
                {
                    IsEnabled = emailNotificationsConfigLegacy214.IsReportGeneratedNotificationEnabled,
                    RecipientsType = emailNotificationsConfigLegacy214.ReportRecipientsType switch
                    {
                        ReportRecipientsTypeLegacy214.AllUsers => GeneratedReportNotificationsRecipientsType.AllRegisteredUsers,
                        ReportRecipientsTypeLegacy214.OwnerOnly => GeneratedReportNotificationsRecipientsType.OwnerOnly,
                        _ => throw new ArgumentOutOfRangeException(nameof(ReportRecipientsTypeLegacy214)),
                    }
                },
                UserRequestNotificationsConfig = new UserRequestNotificationsConfigLegacy217()
                {
                    IsEnabled = emailNotificationsConfigLegacy214.IsUserRequestNotificationEnabled
                },
                BlockedFileNotificationsConfig = new BlockedFileNotificationsConfigLegacy217()
                {
                    RecipientsType = BlockedFileNotificationsRecipientsType.AllRegisteredUsers,
                    IsEnabled = false
                }
            };

            return emailNotificationsConfig;
        }

        /// <summary>
        /// Copies the twelve SMTP fields as they are, password and certificate-warning flag
        /// included; null input yields null so an absent SMTP section stays absent.
        /// </summary>
        private static SmtpLegacy217 CreateSmtpConfig(SmtpLegacy214 smtpLegacy214)
        {
            if (smtpLegacy214 == null)
                return null;

            return new SmtpLegacy217
            {
                Id = smtpLegacy214.Id,
                Host = smtpLegacy214.Host,
                BaseUrl = smtpLegacy214.BaseUrl,
                Username = smtpLegacy214.Username,
                Port = smtpLegacy214.Port,
                SenderAddress = smtpLegacy214.SenderAddress,
                SenderName = smtpLegacy214.SenderName,
                Domain = smtpLegacy214.Domain,
                Password = smtpLegacy214.Password,
                SecureSocketOption = smtpLegacy214.SecureSocketOption,
                IgnoreCertWarnings = smtpLegacy214.IgnoreCertWarnings,
                IsSmtpEnabled = smtpLegacy214.IsSmtpEnabled,
            };
        }

        /// <summary>
        /// Only JsonException and its subtypes, such as reader and serialization errors, are
        /// converted; other exceptions, including the ArgumentNullException Newtonsoft raises for a
        /// null string, pass through unchanged.
        /// </summary>
        private static ImportExportSettingsLegacy214 GetLegacyImportConfig(string configString)
        {
            try
            {
                return JsonConvert.DeserializeObject<ImportExportSettingsLegacy214>(configString);
            }
            catch (JsonException exception)
            {
                // The parser exception is kept as the inner exception, so its details stay
                // available to whoever handles the wrapped error.
                throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json", exception);
            }
        }
    }
}
