/*
 * Static helpers that turn the *Legacy312 settings objects into the current model types, with one
 * helper per storage kind plus SMTP, core, core pool, email notification and scan settings. Each
 * storage helper builds fresh credential and source objects, copies the identity fields Id, Name
 * and ClientId, and passes the nested scan settings through CreateCurrentScanConfig, so every
 * converted storage gets the same scan mapping. The helpers are protected static and keep no
 * state, so only this class and derived types can call them, in any order.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

public class LegacyToCurrentSettingsUpgrader
{
    /// <summary>
    /// Converts each legacy Box request by copying it field for field; every entry must carry
    /// non-null BoxCredentials, BoxSource and ScanConfig, since they are read without null checks
    /// and a null throws NullReferenceException.
    /// </summary>
    protected static IEnumerable<BoxStorageImportRequest> CreateBoxStorageImportRequests(
        IEnumerable<BoxStorageImportRequestLegacy312> enumerableStorageImportRequestLegacy)
    {
        List<BoxStorageImportRequest> boxStoragesImportRequests = new();
        // Each lambda call appends one request, so the output has one entry per legacy entry, in
        // the order ForEach visits them.
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            // Credentials and source are new objects built here, so the converted request holds no
            // BoxCredentials or BoxSource instance from the legacy entry.
            BoxStorageImportRequest request = new()
            {
                BoxCredentials = new BoxCredentials
                {
                    ClientId = o.BoxCredentials.ClientId,
                    ClientSecret = o.BoxCredentials.ClientSecret,
                    EnterpriseId = o.BoxCredentials.EnterpriseId,
                    PrivateKey = o.BoxCredentials.PrivateKey,
                    JwtPrivateKeyPassword = o.BoxCredentials.JwtPrivateKeyPassword,
                    JwtPublicKeyId = o.BoxCredentials.JwtPublicKeyId
                },
                BoxSource = new BoxSource
                {
                    FolderPath = o.BoxSource.FolderPath,
                    UserId = o.BoxSource.UserId,
                    UserName = o.BoxSource.UserName
                },
                BoxStorageType = o.BoxStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            boxStoragesImportRequests.Add(request);
        });

        // The list is filled before returning, so the conversion has already run and the caller
        // can enumerate the result more than once.
        return boxStoragesImportRequests;
    }

    /// <summary>
    /// Follows the same copy pattern as the Box helper; here the credentials also carry UseIamRole
    /// and AssumeRoleArn, which the S3-compatible helper does not copy.
    /// </summary>
    protected static IEnumerable<AmazonS3StorageImportRequest> CreateAmazonS3StorageImportRequests(
        IEnumerable<AmazonS3StorageImportRequestLegacy312> enumerableStorageImportRequestLegacy)
    {
        List<AmazonS3StorageImportRequest> amazonS3StorageImportRequests = new();
        // Each converted request gets its own ScanConfig from CreateCurrentScanConfig, so
        // converted storages never share one scan settings object.
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            AmazonS3StorageImportRequest request = new()
            {
                AmazonS3Credentials = new AmazonS3Credentials
                {
                    ServiceUrl = o.AmazonS3Credentials.ServiceUrl,
                    AccessKeyId = o.AmazonS3Credentials.AccessKeyId,
                    SecretAccessKey = o.AmazonS3Credentials.SecretAccessKey,
                    RegionEndpoint = o.AmazonS3Credentials.RegionEndpoint,
                    UseIamRole = o.AmazonS3Credentials.UseIamRole,
                    AssumeRoleArn = o.AmazonS3Credentials.AssumeRoleArn
                },
                AmazonS3Source = new AmazonS3Source
                {
                    BucketName = o.AmazonS3Source.BucketName,
                    FolderLocation = o.AmazonS3Source.FolderLocation
                },
                AmazonS3StorageType = o.AmazonS3StorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            amazonS3StorageImportRequests.Add(request);
        });

        return amazonS3StorageImportRequests;
    }

    /// <summary>
    /// The S3-compatible credentials copy only the URL, keys and region. UseIamRole and
    /// AssumeRoleArn are left at the defaults of AmazonS3Credentials.
    /// </summary>
    protected static IEnumerable<S3CompatibleStorageImportRequest> CreateS3CompatibleStorageImportRequests(
        IEnumerable<S3CompatibleStorageImportRequestLegacy312> enumerableStorageImportRequestLegacy)
    {
        List<S3CompatibleStorageImportRequest> amazonS3StoragesImportRequests = new();
        // Each legacy entry must have non-null S3CompatibleCredentials, S3CompatibleSource and
        // ScanConfig, because their members are read directly.
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            // The credentials and source use the AmazonS3Credentials and AmazonS3Source types, so
            // both S3 request kinds share one credential and source shape.
            S3CompatibleStorageImportRequest request = new()
            {
                S3CompatibleCredentials = new AmazonS3Credentials
                {
                    ServiceUrl = o.S3CompatibleCredentials.ServiceUrl,
                    AccessKeyId = o.S3CompatibleCredentials.AccessKeyId,
                    SecretAccessKey = o.S3CompatibleCredentials.SecretAccessKey,
                    RegionEndpoint = o.S3CompatibleCredentials.RegionEndpoint
                },
                S3CompatibleSource = new AmazonS3Source
                {
                    BucketName = o.S3CompatibleSource.BucketName,
                    FolderLocation = o.S3CompatibleSource.FolderLocation
                },
                S3CompatibleStorageType = o.S3CompatibleStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            amazonS3StoragesImportRequests.Add(request);
        });

        return amazonS3StoragesImportRequests;
    }

    /// <summary>
    /// Only TenantId, ClientId and ClientSecret go into OneDriveCredentials, and only Group into
    /// the source; the request-level ClientId is a separate field taken from the legacy entry's own
    /// ClientId.
    /// </summary>
    protected static IEnumerable<OneDriveStorageImportRequest> CreateOneDriveStorageImportRequests(
        IEnumerable<OneDriveStorageImportRequestLegacy312> enumerableStorageImportRequestLegacy)
    {
        List<OneDriveStorageImportRequest> oneDriveStorageImportRequests = new();
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            OneDriveStorageImportRequest request = new()
            {
                OneDriveCredentials = new OneDriveCredentials
                {
                    TenantId = o.OneDriveCredentials.TenantId,
                    ClientId = o.OneDriveCredentials.ClientId,
                    ClientSecret = o.OneDriveCredentials.ClientSecret
                },
                OneDriveSource = new OneDriveSource
                {
                    Group = o.OneDriveSource.Group
                },
                OneDriveStorageType = o.OneDriveStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            oneDriveStorageImportRequests.Add(request);
        });

        return oneDriveStorageImportRequests;
    }

    /// <summary>
    /// Copies the four credential fields and the container name; like the other storage helpers, it
    /// throws on the first legacy entry whose credentials, source or scan settings are null.
    /// </summary>
    protected static IEnumerable<AzureBlobStorageImportRequest> CreateAzureBlobStorageImportRequests(
        IEnumerable<AzureBlobStorageImportRequestLegacy312> enumerableStorageImportRequestLegacy)
    {
        List<AzureBlobStorageImportRequest> azureBlobStorageImportRequests = new();
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            AzureBlobStorageImportRequest request = new()
            {
                AzureBlobCredentials = new AzureBlobCredentials
                {
                    TenantId = o.AzureBlobCredentials.TenantId,
                    ClientId = o.AzureBlobCredentials.ClientId,
                    ClientSecret = o.AzureBlobCredentials.ClientSecret,
                    StorageAccount = o.AzureBlobCredentials.StorageAccount
                },
                AzureBlobSource = new AzureBlobSource
                {
                    Container = o.AzureBlobSource.Container
                },
                AzureBlobStorageType = o.AzureBlobStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            azureBlobStorageImportRequests.Add(request);
        });

        return azureBlobStorageImportRequests;
    }

    /// <summary>
    /// Builds the generic SmbCredentials and SmbSource types, the same ones
    /// CreateSmbStorageImportRequests builds, so both SMB-based request kinds carry the same
    /// credential and source shape.
    /// </summary>
    protected static IEnumerable<DellIsilonStorageImportRequest> CreateDellIsilonStorageImportRequests(
        IEnumerable<DellIsilonStorageImportRequestLegacy312> enumerableStoragesLegacy)
    {
        List<DellIsilonStorageImportRequest> dellIsilonStorageImportRequests = new();
        enumerableStoragesLegacy.ForEach(o =>
        {
            DellIsilonStorageImportRequest request = new()
            {
                DellIsilonCredentials = new SmbCredentials
                {
                    User = o.DellIsilonCredentials.User,
                    Password = o.DellIsilonCredentials.Password,
                    Server = o.DellIsilonCredentials.Server
                },
                DellIsilonSource = new SmbSource
                {
                    SharePath = o.DellIsilonSource.SharePath
                },
                DellIsilonStorageType = o.DellIsilonStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            dellIsilonStorageImportRequests.Add(request);
        });

        return dellIsilonStorageImportRequests;
    }

    protected static IEnumerable<SmbStorageImportRequest> CreateSmbStorageImportRequests(
        IEnumerable<SmbStorageImportRequestLegacy312> enumerableStoragesLegacy)
    {
        List<SmbStorageImportRequest> smbStorageStorageImportRequests = new();
        enumerableStoragesLegacy.ForEach(o =>
        {
            // User, Password and Server are the only credential fields carried over, and
            // SmbCompatibleStorageType is copied unchanged into the property of the same name.
            SmbStorageImportRequest request = new()
            {
                SmbCredentials = new SmbCredentials
                {
                    User = o.SmbCredentials.User,
                    Password = o.SmbCredentials.Password,
                    Server = o.SmbCredentials.Server
                },
                SmbSource = new SmbSource
                {
                    SharePath = o.SmbSource.SharePath
                },
                SmbCompatibleStorageType = o.SmbCompatibleStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            smbStorageStorageImportRequests.Add(request);
        });

        return smbStorageStorageImportRequests;
    }

    /// <summary>
    /// Returns null when there is no legacy SMTP section, so an absent section stays absent;
    /// otherwise every listed field, including Port and IsSmtpEnabled, is copied one to one.
    /// </summary>
    protected static Smtp? GetSmtpConfig(SmtpLegacy312? smtpLegacy)
    {
        if (smtpLegacy == null) return null;

        // Values such as Port, Password and SecureSocketOption pass through with no validation or
        // range check, so whatever the legacy section held appears in the result.
        return new Smtp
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
    /// Converts each legacy core entry and keeps Id and CorePoolId unchanged, so the links from
    /// cores to the pools built by GetCorePools still match.
    /// </summary>
    protected static IEnumerable<MetaDefenderCore> GetMetaDefenderCores(
        IEnumerable<MetaDefenderCoreLegacy312> metaDefenderCoreLegacy)
    {
        List<MetaDefenderCore> metaDefenderCores = new();
        metaDefenderCoreLegacy.ForEach(m =>
        {
            // Timeout, UserAgent and WorkflowRule are copied without checks, so empty strings or
            // zero values from the legacy entry pass through as they are.
            MetaDefenderCore metaDefenderCore = new()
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
            metaDefenderCores.Add(metaDefenderCore);
        });

        return metaDefenderCores;
    }

    /// <summary>
    /// Only Id and Name go into each CorePool; because pool Ids are copied unchanged, the
    /// CorePoolId values in converted cores and scan settings still point at the same pools.
    /// </summary>
    protected static IEnumerable<CorePool> GetCorePools(IEnumerable<CorePoolLegacy312> corePoolLegacyList)
    {
        List<CorePool> corePooList = new();
        corePoolLegacyList.ForEach(m =>
        {
            CorePool corePool = new()
            {
                Id = m.Id,
                Name = m.Name
            };
            corePooList.Add(corePool);
        });

        return corePooList;
    }

    /// <summary>
    /// Returns null for a null legacy section; otherwise the three sub-configs are rebuilt, and
    /// each must be non-null because its fields are read directly.
    /// </summary>
    protected static EmailNotificationsConfig? GetEmailNotificationsConfig(
        EmailNotificationsConfigLegacy312 emailNotificationsConfigLegacy)
    {
        if (emailNotificationsConfigLegacy == null) return null;

        // User request notifications carry only IsEnabled, while the blocked-file and
        // generated-report notifications also copy RecipientsType.
        return new EmailNotificationsConfig
        {
            Id = emailNotificationsConfigLegacy.Id,
            BlockedFileNotificationsConfig = new BlockedFileNotificationsConfig
            {
                IsEnabled = emailNotificationsConfigLegacy.BlockedFileNotificationsConfig.IsEnabled,
                RecipientsType = emailNotificationsConfigLegacy.BlockedFileNotificationsConfig.RecipientsType
            },
            GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfig
            {
                IsEnabled = emailNotificationsConfigLegacy.GeneratedReportNotificationsConfig.IsEnabled,
                RecipientsType = emailNotificationsConfigLegacy.GeneratedReportNotificationsConfig.RecipientsType
            },
            UserRequestNotificationsConfig = new UserRequestNotificationsConfig
            {
                IsEnabled = emailNotificationsConfigLegacy.UserRequestNotificationsConfig.IsEnabled
            }
        };
    }

    /// <summary>
    /// Rebuilds the nested scan settings that every storage helper above uses; each nested legacy
    /// object, down to each MoveRemediationStorageConfig, is read without null checks, so a missing
    /// level throws NullReferenceException.
    /// </summary>
    protected static ScanConfig CreateCurrentScanConfig(ScanConfigLegacy312 scanConfigLegacy)
    {
        // HandlingType has no legacy counterpart and is derived from IsEnabled: a legacy real-time
        // scan with IsEnabled true becomes RealTimeHandlingType.Polling, and one with false gets
        // the enum's default value. FileTaggingConfig and DeepCdrConfig are assigned directly from
        // the legacy values, while the allowed, blocked and sanitized remediation sections are
        // rebuilt field by field. Each of those three gets its own MoveRemediationStorageConfig
        // with StorageId, UserId, LocationId and KeepFolderStructure, and only the blocked section
        // also copies BlockedFileHandlingType.
        ScanConfig scanConfig = new()
        {
            CorePoolId = scanConfigLegacy.CorePoolId,
            RealTimeScanConfig = new RealTimeScanConfig
            {
                IsEnabled = scanConfigLegacy.RealTimeScanConfig.IsEnabled,
                StartDate = scanConfigLegacy.RealTimeScanConfig.StartDate,
                HandlingType = scanConfigLegacy.RealTimeScanConfig.IsEnabled
                    ? RealTimeHandlingType.Polling
                    : default
            },
            PostActionsScanConfig = new PostActionsScanConfig
            {
                FileTaggingConfig = scanConfigLegacy.PostActionsScanConfig.FileTaggingConfig,
                DeepCdrConfig = scanConfigLegacy.PostActionsScanConfig.DeepCdrConfig,
                MoveDeleteRemediationConfig = new MoveDeleteRemediationConfig
                {
                    AllowedFileRemediationConfig = new AllowedFileRemediationConfig
                    {
                        IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .AllowedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfig
                        {
                            StorageId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            LocationId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            KeepFolderStructure = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .AllowedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure
                        }
                    },
                    BlockedFileRemediationConfig = new BlockedFileRemediationConfig
                    {
                        IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfig
                        {
                            StorageId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            LocationId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            KeepFolderStructure = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .BlockedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure
                        },
                        BlockedFileHandlingType = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.BlockedFileHandlingType
                    },
                    SanitizedFileRemediationConfig = new SanitizedFileRemediationConfig
                    {
                        IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .SanitizedFileRemediationConfig.IsEnabled,
                        MoveRemediationStorageConfig = new MoveRemediationStorageConfig
                        {
                            StorageId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                            UserId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                            LocationId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                            KeepFolderStructure = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                                .SanitizedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure
                        }
                    },
                    ConfigurableBlockingStrategy = new ConfigurableBlockingStrategy
                    {
                        ShouldTreatFilesWithSensitiveDataAsBlocked = scanConfigLegacy.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithSensitiveDataAsBlocked,
                        ShouldTreatFilesWithVulnerabilitiesAsBlocked = scanConfigLegacy.PostActionsScanConfig
                            .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                            .ShouldTreatFilesWithVulnerabilitiesAsBlocked
                    },
                    BlockingStrategy = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                        .BlockingStrategy
                }
            }
        };
        // ConfigurableBlockingStrategy keeps both the sensitive-data and the vulnerability flags,
        // and BlockingStrategy is copied as it is, so the legacy blocking choice carries over
        // unchanged.
        return scanConfig;
    }
}
