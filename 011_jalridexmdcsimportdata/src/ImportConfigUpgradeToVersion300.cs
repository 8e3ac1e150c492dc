/*
 * Converts an import configuration JSON string from the Legacy223 object model to the Legacy300
 * object model and returns the result as JSON. UpgradeImportConfig drives the flow.
 * GetLegacyImportConfig parses the text with Json.NET, then one private mapper per section builds
 * the new object graph, and the graph is serialized again with Version replaced by UpgradeVersion.
 * The eight storage mappers share one shape and each calls CreateCurrentScanConfig for its nested
 * scan settings, which is where a section is renamed and a field is added. The DataContract
 * classes at the end describe the legacy JSON that deserialization fills.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

/// <summary>
/// Holds no instance state: the only field is static readonly and every helper is static, so the
/// interface method depends only on its argument.
/// </summary>
public sealed class ImportConfigUpgradeToVersion300 : IImportConfigUpgrade
{
    /// <summary>
    /// Written into every upgraded config whatever Version the input carries; the legacy Version
    /// property is never read during the upgrade.
    /// </summary>
    private static readonly Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version300;
    /// <summary>
    /// Malformed JSON surfaces as ImportConfigUpgradeException. A nested object that is missing
    /// from otherwise valid JSON surfaces as the NullReferenceException from the property read, and
    /// that exception is not wrapped.
    /// </summary>
    public string UpgradeImportConfig(string importConfig)
    {
        // Null when the JSON text itself deserializes to null, for example the literal null.
        var legacyConfig = GetLegacyImportConfig(importConfig);

        // Each section goes through its own mapper. When legacyConfig is null, the ?. yields null
        // for every section. The ! only silences the nullable warning, so a null collection is
        // handed to the mapper's ForEach as it is. ActivationKey passes through unchanged, and
        // Smtp and EmailNotificationsConfig stay null when they are absent.
        var currentConfig = new ImportExportSettingsLegacy300
        {
            BoxStorages = CreateBoxStorageImportRequests(legacyConfig?.BoxStorages!),
            AmazonS3Storages = CreateAmazonS3StorageImportRequests(legacyConfig?.AmazonS3Storages!),
            S3CompatibleStorages = CreateS3CompatibleStorageImportRequests(legacyConfig?.S3CompatibleStorages!),
            OneDriveStorages = CreateOneDriveStorageImportRequests(legacyConfig?.OneDriveStorages!),
            AzureBlobStorages = CreateAzureBlobStorageImportRequests(legacyConfig?.AzureBlobStorages!),
            AzureFilesStorages = CreateAzureFileStorageImportRequests(legacyConfig?.AzureFilesStorages!),
            DellIsilonStorages = CreateDellIsilonStorageImportRequests(legacyConfig?.DellIsilonStorages!),
            SmbStorages = CreateSmbStorageImportRequests(legacyConfig?.SmbStorages!),
            CorePools = GetCorePools(legacyConfig?.CorePools!),
            MetaDefenderCores = GetMetaDefenderCores(legacyConfig?.MetaDefenderCores!),
            ActivationKey = legacyConfig?.ActivationKey!,
            EmailNotificationsConfig = GetEmailNotificationsConfig(legacyConfig?.EmailNotificationsConfig)!,
            Smtp = GetSmtpConfig(legacyConfig?.Smtp),
            Version = UpgradeVersion
        };

        // Uses Json.NET's default settings, so no indentation or type-name options are applied to
        // the output.
        return JsonConvert.SerializeObject(currentConfig);
    }

    /// <summary>
    /// Builds a fresh list with one Legacy300 request per legacy entry. Unlike the S3-compatible
    /// mapper, all six credential fields are copied, including UseIamRole and AssumeRoleArn. Id and
    /// Name are copied verbatim, so anything that refers to this storage by Id, such as a
    /// remediation StorageId, still matches after the upgrade.
    /// </summary>
    private static IEnumerable<AmazonS3StorageImportRequestLegacy300>? CreateAmazonS3StorageImportRequests(
        IEnumerable<AmazonS3StorageImportRequestLegacy223>? enumerableStorageImportRequestLegacy)
    {
        var amazonS3StorageImportRequests = new List<AmazonS3StorageImportRequestLegacy300>();

        // The ! adds no runtime check. Each credential and source read assumes the nested object
        // was present in the JSON, because the legacy types initialise those properties to null!.
        enumerableStorageImportRequestLegacy!.ForEach(o =>
        {
            var converted = new AmazonS3StorageImportRequestLegacy300
            {
                AmazonS3Credentials = new AmazonSdkCredentialsLegacy300()
                {
                    ServiceUrl = o.AmazonS3Credentials.ServiceUrl, 
                    AccessKeyId = o.AmazonS3Credentials.AccessKeyId,
                    SecretAccessKey = o.AmazonS3Credentials.SecretAccessKey, 
                    RegionEndpoint = o.AmazonS3Credentials.RegionEndpoint,
                    UseIamRole = o.AmazonS3Credentials.UseIamRole,
                    AssumeRoleArn = o.AmazonS3Credentials.AssumeRoleArn
                },
                AmazonS3Source = new AmazonS3SourceLegacy300
                {
                    BucketName = o.AmazonS3Source.BucketName, 
                    FolderLocation = o.AmazonS3Source.FolderLocation
                },
                AmazonS3StorageType = o.AmazonS3StorageType,
                Id = o.Id, 
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            amazonS3StorageImportRequests.Add(converted);
        });
        return amazonS3StorageImportRequests;
    }

    /// <summary>
    /// Follows the shared storage-mapper pattern: it rebuilds credentials and source field by
    /// field, copies the storage type, Id and Name, and converts the scan config. All six Box
    /// credential fields, including the JWT private key, its password and the public key id, are
    /// carried over unchanged.
    /// </summary>
    private static IEnumerable<BoxStorageImportRequestLegacy300>? CreateBoxStorageImportRequests(
        IEnumerable<BoxStorageImportRequestLegacy223>? enumerableStorageImportRequestLegacy)
    {
        var boxStoragesImportRequests = new List<BoxStorageImportRequestLegacy300>();

        enumerableStorageImportRequestLegacy!.ForEach(o =>
        {
            var converted = new BoxStorageImportRequestLegacy300
            {
                BoxCredentials = new BoxCredentialsLegacy300()
                {
                    ClientId = o.BoxCredentials.ClientId,
                    ClientSecret = o.BoxCredentials.ClientSecret,
                    EnterpriseId = o.BoxCredentials.EnterpriseId,
                    PrivateKey = o.BoxCredentials.PrivateKey,
                    JwtPrivateKeyPassword = o.BoxCredentials.JwtPrivateKeyPassword,
                    JwtPublicKeyId = o.BoxCredentials.JwtPublicKeyId,
                },
                BoxSource = new BoxSourceLegacy300()
                    { FolderPath = o.BoxSource.FolderPath, UserId = o.BoxSource.UserId, UserName = o.BoxSource.UserName },
                BoxStorageType = o.BoxStorageType,
                Id = o.Id,
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            boxStoragesImportRequests.Add(converted);
        });
        return boxStoragesImportRequests;
    }

    /// <summary>
    /// Reuses the Amazon credential and source Legacy300 types but copies only ServiceUrl,
    /// AccessKeyId, SecretAccessKey and RegionEndpoint. UseIamRole and AssumeRoleArn are not
    /// assigned, so they hold whatever the Legacy300 credentials type initialises them to.
    /// </summary>
    private static IEnumerable<S3CompatibleStorageImportRequestLegacy300>? CreateS3CompatibleStorageImportRequests(
        IEnumerable<S3CompatibleStorageImportRequestLegacy223>?
            enumerableStorageImportRequestLegacy)
    {
        var amazonS3StoragesImportRequests = new List<S3CompatibleStorageImportRequestLegacy300>();

        enumerableStorageImportRequestLegacy!.ForEach(o =>
        {
            var converted = new S3CompatibleStorageImportRequestLegacy300
            {
                S3CompatibleCredentials = new AmazonSdkCredentialsLegacy300()
                {
                    ServiceUrl = o.S3CompatibleCredentials.ServiceUrl, AccessKeyId = o.S3CompatibleCredentials.AccessKeyId,
                    SecretAccessKey = o.S3CompatibleCredentials.SecretAccessKey, RegionEndpoint = o.S3CompatibleCredentials.RegionEndpoint
                },
                S3CompatibleSource = new AmazonS3SourceLegacy300()
                    { BucketName = o.S3CompatibleSource.BucketName, FolderLocation = o.S3CompatibleSource.FolderLocation },
                S3CompatibleStorageType = o.S3CompatibleStorageType,
                Id = o.Id,
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            amazonS3StoragesImportRequests.Add(converted);
        });
        return amazonS3StoragesImportRequests;
    }

    /// <summary>
    /// Copies TenantId, ClientId and ClientSecret into new credentials and the single Group value
    /// into a new source. Storage type, Id, Name and scan config follow the shared pattern.
    /// </summary>
    private static IEnumerable<OneDriveStorageImportRequestLegacy300>? CreateOneDriveStorageImportRequests(
        IEnumerable<OneDriveStorageImportRequestLegacy223>? enumerableStorageImportRequestLegacy)
    {
        var oneDriveStorageImportRequests = new List<OneDriveStorageImportRequestLegacy300>();

        enumerableStorageImportRequestLegacy!.ForEach(o =>
        {
            var converted = new OneDriveStorageImportRequestLegacy300
            {
                OneDriveCredentials = new OneDriveCredentialsLegacy300()
                    { TenantId = o.OneDriveCredentials.TenantId, ClientId = o.OneDriveCredentials.ClientId, ClientSecret = o.OneDriveCredentials.ClientSecret },
                OneDriveSource = new OneDriveSourceLegacy300() { Group = o.OneDriveSource.Group },
                OneDriveStorageType = o.OneDriveStorageType,
                Id = o.Id,
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            oneDriveStorageImportRequests.Add(converted);
        });
        return oneDriveStorageImportRequests;
    }

    /// <summary>
    /// Copies the four Azure Blob credential strings and the Container name into fresh Legacy300
    /// objects. The rest matches the other storage mappers.
    /// </summary>
    private static IEnumerable<AzureBlobStorageImportRequestLegacy300>? CreateAzureBlobStorageImportRequests(
        IEnumerable<AzureBlobStorageImportRequestLegacy223>?
            enumerableStorageImportRequestLegacy)
    {
        var azureBlobStorageImportRequests = new List<AzureBlobStorageImportRequestLegacy300>();

        enumerableStorageImportRequestLegacy!.ForEach(o =>
        {
            var converted = new AzureBlobStorageImportRequestLegacy300
            {
                AzureBlobCredentials = new AzureBlobCredentialsLegacy300()
                {
                    TenantId = o.AzureBlobCredentials.TenantId,
                    ClientId = o.AzureBlobCredentials.ClientId,
                    ClientSecret = o.AzureBlobCredentials.ClientSecret,
                    StorageAccount = o.AzureBlobCredentials.StorageAccount
                },
                AzureBlobSource = new AzureBlobSourceLegacy300() { Container = o.AzureBlobSource.Container },
                AzureBlobStorageType = o.AzureBlobStorageType,
                Id = o.Id,
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            azureBlobStorageImportRequests.Add(converted);
        });
        return azureBlobStorageImportRequests;
    }

    /// <summary>
    /// Azure Files requests use the SMB credential and source shapes in both models. They are
    /// therefore mapped into SmbCredentialsLegacy300 and SmbSourceLegacy300 with User, Password,
    /// Server and SharePath.
    /// </summary>
    private static IEnumerable<AzureFilesStorageImportRequestLegacy300>? CreateAzureFileStorageImportRequests(
        IEnumerable<AzureFilesStorageImportRequestLegacy223>? enumerableStoragesLegacy)
    {
        var azureFilesStorageImportRequests = new List<AzureFilesStorageImportRequestLegacy300>();

        enumerableStoragesLegacy!.ForEach(o =>
        {
            var converted = new AzureFilesStorageImportRequestLegacy300
            {
                AzureFilesCredentials = new SmbCredentialsLegacy300()
                    { User = o.AzureFilesCredentials.User, Password = o.AzureFilesCredentials.Password, Server = o.AzureFilesCredentials.Server },
                AzureFilesSource = new SmbSourceLegacy300() { SharePath = o.AzureFilesSource.SharePath },
                AzureFilesStorageType = o.AzureFilesStorageType,
                Id = o.Id,
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            azureFilesStorageImportRequests.Add(converted);
        });
        return azureFilesStorageImportRequests;
    }

    /// <summary>
    /// Dell Isilon requests are mapped exactly like Azure Files: SMB-shaped credentials and a
    /// SharePath source, with only the storage-type property differing.
    /// </summary>
    private static IEnumerable<DellIsilonStorageImportRequestLegacy300>? CreateDellIsilonStorageImportRequests(
        IEnumerable<DellIsilonStorageImportRequestLegacy223>? enumerableStoragesLegacy)
    {
        var dellIsilonStorageImportRequests = new List<DellIsilonStorageImportRequestLegacy300>();

        enumerableStoragesLegacy!.ForEach(o =>
        {
            var converted = new DellIsilonStorageImportRequestLegacy300
            {
                DellIsilonCredentials = new SmbCredentialsLegacy300()
                    { User = o.DellIsilonCredentials.User, Password = o.DellIsilonCredentials.Password, Server = o.DellIsilonCredentials.Server },
                DellIsilonSource = new SmbSourceLegacy300() { SharePath = o.DellIsilonSource.SharePath },
                DellIsilonStorageType = o.DellIsilonStorageType,
                Id = o.Id,
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            dellIsilonStorageImportRequests.Add(converted);
        });
        return dellIsilonStorageImportRequests;
    }

    /// <summary>
    /// The storage-type property is named SmbCompatibleStorageType on both sides. Credentials and
    /// source are the same SMB shapes used for Azure Files and Dell Isilon.
    /// </summary>
    private static IEnumerable<SmbStorageImportRequestLegacy300>? CreateSmbStorageImportRequests(
        IEnumerable<SmbStorageImportRequestLegacy223>? enumerableStoragesLegacy)
    {
        var smbStorageStorageImportRequests = new List<SmbStorageImportRequestLegacy300>();

        enumerableStoragesLegacy!.ForEach(o =>
        {
            var converted = new SmbStorageImportRequestLegacy300
            {
                SmbCredentials = new SmbCredentialsLegacy300()
                    { User = o.SmbCredentials.User, Password = o.SmbCredentials.Password, Server = o.SmbCredentials.Server },
                SmbSource = new SmbSourceLegacy300() { SharePath = o.SmbSource.SharePath },
                SmbCompatibleStorageType = o.SmbCompatibleStorageType,
                Id = o.Id,
                Name = o.Name,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            smbStorageStorageImportRequests.Add(converted);
        });
        return smbStorageStorageImportRequests;
    }

    /// <summary>
    /// Null in gives null out, so a config without SMTP settings stays without them. Otherwise all
    /// twelve fields, Password included, are copied without change.
    /// </summary>
    private static SmtpLegacy300? GetSmtpConfig(SmtpLegacy223? smtpLegacy)
    {
        if (smtpLegacy == null)
        {
            return null;
        }

        return new SmtpLegacy300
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

    /// <summary>
    /// Unlike the Smtp and email helpers, this has no null guard, so a missing MetaDefenderCores
    /// section reaches ForEach as null. All eight fields, ApiKey and CorePoolId among them, are
    /// copied as they are, so each core still points at the pool Id that GetCorePools carries over.
    /// </summary>
    private static IEnumerable<MetaDefenderCoreLegacy300> GetMetaDefenderCores(
        IEnumerable<MetaDefenderCoreLegacy223>? metaDefenderCoreLegacy)
    {
        var metaDefenderCores = new List<MetaDefenderCoreLegacy300>();
        metaDefenderCoreLegacy!.ForEach(m =>
        {
            var converted = new MetaDefenderCoreLegacy300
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
            metaDefenderCores.Add(converted);
        });
        return metaDefenderCores;
    }

    /// <summary>
    /// A pool has only Id and Name. Keeping Id unchanged keeps every CorePoolId held by a core or a
    /// scan config pointing at the same pool.
    /// </summary>
    private static IEnumerable<CorePoolLegacy300> GetCorePools(IEnumerable<CorePoolLegacy223>? corePoolLegacyList)
    {
        var corePooList = new List<CorePoolLegacy300>();
        corePoolLegacyList!.ForEach(m =>
        {
            var converted = new CorePoolLegacy300
            {
                Id = m.Id,
                Name = m.Name
            };
            corePooList.Add(converted);
        });
        return corePooList;
    }

    /// <summary>
    /// Returns null when the section is absent. Otherwise the three sub-configs are rebuilt and
    /// read without null checks, so a present section with a missing sub-object throws
    /// NullReferenceException. The user-request sub-config carries only IsEnabled and has no
    /// RecipientsType.
    /// </summary>
    private static EmailNotificationsConfigLegacy300? GetEmailNotificationsConfig(
        EmailNotificationsConfigLegacy223? emailNotificationsConfigLegacy)
    {
        if (emailNotificationsConfigLegacy == null)
        {
            return null;
        }

        return new EmailNotificationsConfigLegacy300
        {
            Id = emailNotificationsConfigLegacy.Id,
            BlockedFileNotificationsConfig = new BlockedFileNotificationsConfigLegacy300
            {
                IsEnabled = emailNotificationsConfigLegacy.BlockedFileNotificationsConfig.IsEnabled,
                RecipientsType = emailNotificationsConfigLegacy.BlockedFileNotificationsConfig.RecipientsType
            },
            GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfigLegacy300
            {
                IsEnabled = emailNotificationsConfigLegacy.GeneratedReportNotificationsConfig.IsEnabled,
                RecipientsType = emailNotificationsConfigLegacy.GeneratedReportNotificationsConfig.RecipientsType
            },
            UserRequestNotificationsConfig = new UserRequestNotificationsConfigLegacy300
            {
                IsEnabled = emailNotificationsConfigLegacy.UserRequestNotificationsConfig.IsEnabled
            }
        };
    }

    /// <summary>
    /// Translates one storage's scan settings. The legacy NewFilesScanConfig becomes
    /// RealTimeScanConfig: IsEnabled and StartDate are copied, and HandlingType is set to
    /// default(RealTimeHandlingType) because the legacy model has no value to take it from. For
    /// example, IsEnabled true and a StartDate give the same two values plus the default handling
    /// type. FileTaggingConfig, DeepCdrConfig and BlockingStrategy are assigned straight across.
    /// The allowed, blocked and sanitized remediation branches, their move-target configs
    /// (StorageId, UserId, LocationId, KeepFolderStructure) and both blocking flags are rebuilt
    /// field by field.
    /// </summary>
    private static ScanConfigLegacy300 CreateCurrentScanConfig(ScanConfigLegacy223 scanConfigLegacy) => 
        new()
        {
            CorePoolId = scanConfigLegacy.CorePoolId,
            RealTimeScanConfig = new RealTimeScanConfigLegacy300
            {
                IsEnabled = scanConfigLegacy.NewFilesScanConfig.IsEnabled,
                StartDate = scanConfigLegacy.NewFilesScanConfig.StartDate,
                HandlingType = default(RealTimeHandlingType),
            },
            PostActionsScanConfig = new PostActionsScanConfigLegacy300
            {
                FileTaggingConfig = scanConfigLegacy.PostActionsScanConfig.FileTaggingConfig,
                DeepCdrConfig = scanConfigLegacy.PostActionsScanConfig.DeepCdrConfig,
                MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy300
                {
                    AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy300
                    {
                        IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .AllowedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy300
                        {
                            StorageId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            LocationId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            KeepFolderStructure = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure,
                        }
                    },
                    BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy300
                    {
                        BlockedFileHandlingType = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.BlockedFileHandlingType,
                        IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy300
                        {
                            StorageId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            LocationId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            KeepFolderStructure = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure,
                        }
                    },
                    SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy300
                    {
                        IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .SanitizedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy300
                        {
                            StorageId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            LocationId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            KeepFolderStructure = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure,
                        }
                    },
                    ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy300()
                    {
                        ShouldTreatFilesWithSensitiveDataAsBlocked = scanConfigLegacy.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithSensitiveDataAsBlocked,
                        ShouldTreatFilesWithVulnerabilitiesAsBlocked = scanConfigLegacy.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithVulnerabilitiesAsBlocked
                    },
                    BlockingStrategy = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                        .BlockingStrategy,
                }
            },
        };

    /// <summary>
    /// Catches only JsonException and rethrows it as ImportConfigUpgradeException with the original
    /// exception as the inner exception. Json.NET's reader and serialization exceptions both derive
    /// from JsonException, so bad syntax and a type mismatch, such as a string where a list is
    /// expected, are reported the same way.
    /// </summary>
    private static ImportExportSettingsLegacy223? GetLegacyImportConfig(string configString)
    {
        try
        {
            var footConfig = JsonConvert.DeserializeObject<ImportExportSettingsLegacy223>(configString);
            return footConfig;
        }
        catch (JsonException e)
        {
            throw new ImportConfigUpgradeException($"The config you have entered does not represent a valid json", e);
        }
    }
}

/// <summary>
/// The legacy JSON shape that GetLegacyImportConfig reads. Because the class carries DataContract,
/// Json.NET binds only the DataMember properties. Every section is nullable, so any of them may be
/// absent from the input.
/// </summary>
[DataContract]
public sealed class ImportExportSettingsLegacy223
{
    [DataMember] public IEnumerable<BoxStorageImportRequestLegacy223>? BoxStorages { get; set; }

    [DataMember] public IEnumerable<AmazonS3StorageImportRequestLegacy223>? AmazonS3Storages { get; set; }

    [DataMember] public IEnumerable<S3CompatibleStorageImportRequestLegacy223>? S3CompatibleStorages { get; set; }

    [DataMember] public IEnumerable<OneDriveStorageImportRequestLegacy223>? OneDriveStorages { get; set; }

    [DataMember] public IEnumerable<AzureBlobStorageImportRequestLegacy223>? AzureBlobStorages { get; set; }

    [DataMember] public IEnumerable<AzureFilesStorageImportRequestLegacy223>? AzureFilesStorages { get; set; }

    [DataMember] public IEnumerable<DellIsilonStorageImportRequestLegacy223>? DellIsilonStorages { get; set; }
    
    [DataMember] public IEnumerable<SmbStorageImportRequestLegacy223>? SmbStorages { get; set; }

    [DataMember] public IEnumerable<MetaDefenderCoreLegacy223>? MetaDefenderCores { get; set; }
    
    [DataMember] public IEnumerable<CorePoolLegacy223>? CorePools { get; set; }

    [DataMember] public EmailNotificationsConfigLegacy223? EmailNotificationsConfig { get; set; }

    /// <summary>
    /// EmitDefaultValue = false affects only writing: a null ActivationKey would be left out when
    /// serialized. Reading is unaffected.
    /// </summary>
    [DataMember(EmitDefaultValue = false)] public string? ActivationKey { get; set; }

    /// <summary>
    /// Initialised to null! and never read by the upgrade; the output takes UpgradeVersion instead.
    /// </summary>
    [DataMember] public Version Version { get; set; } = null!;
    
    /// <summary>
    /// Like ActivationKey, this is omitted when it is null and the object is written back out. A
    /// null value is turned into a null SmtpLegacy300 by GetSmtpConfig.
    /// </summary>
    [DataMember(EmitDefaultValue = false)] public SmtpLegacy223? Smtp { get; set; }
}

/// <summary>
/// Base class for every legacy storage request. The mappers copy Id and Name verbatim and hand
/// ScanConfig to CreateCurrentScanConfig.
/// </summary>
[DataContract]
public class StorageImportRequestLegacy223
{
    [DataMember] public string Id { get; init; } = null!;

    [DataMember] public string Name { get; init; } = null!;

    /// <summary>
    /// Starts as a new ScanConfigLegacy223, so a request whose JSON omits ScanConfig still gives
    /// CreateCurrentScanConfig a non-null object.
    /// </summary>
    [DataMember] public ScanConfigLegacy223 ScanConfig { get; init; } = new();
}

/// <summary>
/// Empty base with no members. The mappers always work with the concrete credential subtypes.
/// </summary>
[DataContract]
public abstract class StorageCredentialsLegacy223
{
}

/// <summary>
/// Empty base with no members, like the credentials base. The mappers read only the concrete source
/// subtypes.
/// </summary>
[DataContract]
public abstract class StorageSourceLegacy223
{
}

/// <summary>
/// Mapped by CreateAzureBlobStorageImportRequests into AzureBlobStorageImportRequestLegacy300.
/// </summary>
[DataContract]
public sealed class AzureBlobStorageImportRequestLegacy223 : StorageImportRequestLegacy223
{
    /// <summary>
    /// null! only quiets the compiler. If the JSON omits AzureBlobCredentials, the property stays
    /// null and the mapper's first read of it throws.
    /// </summary>
    [DataMember] public AzureBlobCredentialsLegacy223 AzureBlobCredentials { get; set; } = null!;

    [DataMember] public AzureBlobSourceLegacy223 AzureBlobSource { get; set; } = null!;

    /// <summary>
    /// Starts default-constructed, so an omitted storage type still yields a value to copy.
    /// </summary>
    [DataMember] public AzureBlobStorageType AzureBlobStorageType { get; set; } = new();
}

/// <summary>
/// All four strings, ClientSecret included, are copied one-to-one into
/// AzureBlobCredentialsLegacy300.
/// </summary>
[DataContract]
public sealed class AzureBlobCredentialsLegacy223 : StorageCredentialsLegacy223
{
    [DataMember] public string TenantId { get; set; } = null!;
    [DataMember] public string ClientId { get; set; } = null!;

    [DataMember] public string ClientSecret { get; set; } = null!;

    [DataMember] public string StorageAccount { get; set; } = null!;
}

[DataContract]
public sealed class AzureBlobSourceLegacy223 : StorageSourceLegacy223
{
    /// <summary>
    /// The only source field for Azure Blob; it is copied into AzureBlobSourceLegacy300.Container.
    /// </summary>
    [DataMember] public string Container { get; set; } = null!;
}

/// <summary>
/// Mapped by CreateSmbStorageImportRequests. Its credentials and source are read without null
/// checks, so both must be present in the JSON.
/// </summary>
[DataContract]
public sealed class SmbStorageImportRequestLegacy223 : StorageImportRequestLegacy223
{
    [DataMember] public SmbCredentialsLegacy223 SmbCredentials { get; set; } = null!;

    [DataMember] public SmbSourceLegacy223 SmbSource { get; set; } = null!;

    /// <summary>
    /// Default-constructed when omitted, so the mapper always has a value to copy.
    /// </summary>
    [DataMember] public SmbCompatibleStorageType SmbCompatibleStorageType { get; set; } = new();
}

/// <summary>
/// Uses the SMB credential and source types under Dell Isilon property names, and is mapped by
/// CreateDellIsilonStorageImportRequests.
/// </summary>
[DataContract]
public sealed class DellIsilonStorageImportRequestLegacy223 : StorageImportRequestLegacy223
{
    [DataMember] public SmbCredentialsLegacy223 DellIsilonCredentials { get; set; } = null!;

    [DataMember] public SmbSourceLegacy223 DellIsilonSource { get; set; } = null!;

    [DataMember] public DellIsilonStorageType DellIsilonStorageType { get; set; } = new();
}


/// <summary>
/// Uses the same SMB credential and source types as the SMB and Dell Isilon requests, and is mapped
/// by CreateAzureFileStorageImportRequests.
/// </summary>
[DataContract]
public sealed class AzureFilesStorageImportRequestLegacy223 : StorageImportRequestLegacy223
{
    [DataMember] public SmbCredentialsLegacy223 AzureFilesCredentials { get; set; } = null!;

    [DataMember] public SmbSourceLegacy223 AzureFilesSource { get; set; } = null!;

    [DataMember] public AzureFilesStorageType AzureFilesStorageType { get; set; } = new();
}

/// <summary>
/// Shared by the SMB, Dell Isilon and Azure Files requests. Each field maps one-to-one onto
/// SmbCredentialsLegacy300.
/// </summary>
[DataContract]
public sealed class SmbCredentialsLegacy223 : StorageCredentialsLegacy223
{
    [DataMember] public string User { get; set; } = null!;

    [DataMember] public string Password { get; set; } = null!;

    [DataMember] public string Server { get; set; } = null!;
}

/// <summary>
/// Shared source shape for the three SMB-style storages. SharePath is its only field and is copied
/// unchanged.
/// </summary>
[DataContract]
public sealed class SmbSourceLegacy223 : StorageSourceLegacy223
{
    [DataMember] public string SharePath { get; set; } = null!;
}

/// <summary>
/// Mapped by CreateOneDriveStorageImportRequests. Credentials and source are read without null
/// checks, so the JSON must supply both.
/// </summary>
[DataContract]
public sealed class OneDriveStorageImportRequestLegacy223 : StorageImportRequestLegacy223
{
    [DataMember] public OneDriveCredentialsLegacy223 OneDriveCredentials { get; set; } = null!;

    [DataMember] public OneDriveSourceLegacy223 OneDriveSource { get; set; } = null!;

    /// <summary>
    /// Default-constructed when omitted, matching the other storage-type properties.
    /// </summary>
    [DataMember] public OneDriveStorageType OneDriveStorageType { get; set; } = new();
}
