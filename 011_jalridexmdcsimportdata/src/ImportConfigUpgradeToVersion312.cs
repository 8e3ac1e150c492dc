/*
 * Converts an import configuration JSON string from the 300 shape to the 312 shape.
 * UpgradeImportConfig parses the text into ImportExportSettingsLegacy300, passes each section to a
 * static mapper, and serializes the resulting ImportExportSettingsLegacy312 back to JSON. Each
 * mapper copies fields into newly built Legacy312 objects. Each storage mapper hands its nested
 * scan settings to CreateCurrentScanConfig. The mappers share no state, so their order does not
 * matter. Every storage entry gets a newly generated ClientId, so upgrading the same input twice
 * gives different values there. The output version is always Version312, whatever the input
 * declared.
 */
using System;
using System.Collections.Generic;
using jalridex.mdcs.common;
using static jalridex.mdcs.import.data.ImportConfigBreakingChangesVersions;
using Newtonsoft.Json;

namespace jalridex.mdcs.import.data;

/// <summary>
/// Has no instance fields and only static helpers, so one instance can serve any number of upgrade
/// calls.
/// </summary>
public sealed class ImportConfigUpgradeToVersion312 : IImportConfigUpgrade
{
    /// <summary>
    /// Version written into every upgraded config. It comes from
    /// ImportConfigBreakingChangesVersions through the static using. The Version read from the
    /// input is not consulted anywhere in this class.
    /// </summary>
    static readonly Version UpgradeVersion = Version312;

    /// <summary>
    /// Takes legacy JSON text and returns 312-format JSON text. Malformed JSON surfaces as
    /// ImportConfigUpgradeException from GetLegacyImportConfig, while exceptions thrown during
    /// mapping propagate unchanged.
    /// </summary>
    public string UpgradeImportConfig(string importConfig)
    {
        // Parsing comes first so every mapper below works on typed legacy objects. The
        // null-conditional accesses that follow pass a missing or null section to its mapper as a
        // null argument.
        var legacyImportConfig = GetLegacyImportConfig(importConfig);
        // Each section is mapped independently into the new settings object. Only the AlibabaCloud
        // and GoogleCloud lists are replaced by an empty list when absent. ActivationKey is copied
        // as-is. GetSmtpConfig and GetEmailNotificationsConfig return null for a missing section,
        // so those stay null in the output.
        var importConfigToDeserialize = new ImportExportSettingsLegacy312()
        {
            BoxStorages = CreateBoxStorageImportRequests(legacyImportConfig?.BoxStorages),
            AmazonS3Storages = CreateAmazonS3StorageImportRequests(legacyImportConfig?.AmazonS3Storages),
            S3CompatibleStorages =
                CreateS3CompatibleStorageImportRequests(legacyImportConfig?.S3CompatibleStorages),
            OneDriveStorages = CreateOneDriveStorageImportRequests(legacyImportConfig?.OneDriveStorages),
            AzureBlobStorages = CreateAzureBlobStorageImportRequests(legacyImportConfig?.AzureBlobStorages),
            AzureFilesStorages = CreateAzureFileStorageImportRequests(legacyImportConfig?.AzureFilesStorages),
            DellIsilonStorages = CreateDellIsilonStorageImportRequests(legacyImportConfig?.DellIsilonStorages),
            SmbStorages = CreateSmbStorageImportRequests(legacyImportConfig?.SmbStorages),
            AlibabaCloudStorages = CreateAlibabaCloudStorageImportRequests(legacyImportConfig?.AlibabaCloudStorages ?? new List<AlibabaCloudStorageImportRequestLegacy300>()),
            GoogleCloudStorages = CreateGoogleCloudStorageImportRequests(legacyImportConfig?.GoogleCloudStorages ?? new List<GoogleCloudStorageImportRequestLegacy300>()),
            CorePools = GetCorePools(legacyImportConfig?.CorePools),
            MetaDefenderCores = GetMetaDefenderCores(legacyImportConfig?.MetaDefenderCores),
            ActivationKey = legacyImportConfig?.ActivationKey,
            EmailNotificationsConfig = GetEmailNotificationsConfig(legacyImportConfig?.EmailNotificationsConfig),
            Smtp = GetSmtpConfig(legacyImportConfig?.Smtp),
            Version = UpgradeVersion,
        };
        // JsonConvert's default settings use no indentation, so the result is a single-line JSON
        // string.
        return JsonConvert.SerializeObject(importConfigToDeserialize);
    }

    /// <summary>
    /// Deserializes the raw text into the 300 shape. Only JsonException and its subclasses, such as
    /// Newtonsoft's reader and serialization errors, are wrapped in ImportConfigUpgradeException,
    /// with the original kept as the inner exception. Any other exception escapes as it is.
    /// </summary>
    static ImportExportSettingsLegacy300 GetLegacyImportConfig(string configString)
    {
        try
        {
            return JsonConvert.DeserializeObject<ImportExportSettingsLegacy300>(configString);
        }
        catch (JsonException e)
        {
            throw new ImportConfigUpgradeException("The config you have entered does not represent a valid json", e);
        }
    }

    /// <summary>
    /// Builds one BoxStorageImportRequestLegacy312 per legacy entry. Credentials and source are
    /// rebuilt field by field into the 312 types, while BoxStorageType, Id and Name carry over
    /// as-is.
    /// </summary>
    static IEnumerable<BoxStorageImportRequestLegacy312> CreateBoxStorageImportRequests(
        IEnumerable<BoxStorageImportRequestLegacy300> enumerableStorageImportRequestLegacy)
    {
        var boxStoragesImportRequests = new List<BoxStorageImportRequestLegacy312>();
        // This ForEach is an extension method rather than List<T>.ForEach, because the parameter
        // is typed IEnumerable. Each callback builds one request and appends it, giving one output
        // element per visited entry.
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            // BoxCredentials, BoxSource, ScanConfig and its children are dereferenced without null
            // checks, so each entry must carry all of them or a NullReferenceException is thrown.
            // The request's own ClientId is a fresh GUID in the 36-character hyphenated "D"
            // format. It is separate from BoxCredentials.ClientId, which is copied from the input.
            var boxStoragesImportRequest = new BoxStorageImportRequestLegacy312()
            {
                BoxCredentials = new BoxCredentialsLegacy312()
                {
                    ClientId = o.BoxCredentials.ClientId,
                    ClientSecret = o.BoxCredentials.ClientSecret,
                    EnterpriseId = o.BoxCredentials.EnterpriseId,
                    PrivateKey = o.BoxCredentials.PrivateKey,
                    JwtPrivateKeyPassword = o.BoxCredentials.JwtPrivateKeyPassword,
                    JwtPublicKeyId = o.BoxCredentials.JwtPublicKeyId
                },
                BoxSource = new BoxSourceLegacy312()
                {
                    FolderPath = o.BoxSource.FolderPath,
                    UserId = o.BoxSource.UserId,
                    UserName = o.BoxSource.UserName,
                },
                BoxStorageType = o.BoxStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            boxStoragesImportRequests.Add(boxStoragesImportRequest);
        });
        // The List is returned as IEnumerable, so the result is already fully built before
        // serialization.
        return boxStoragesImportRequests;
    }

    /// <summary>
    /// Follows the same pattern for AmazonS3 entries. All six credential fields, including
    /// UseIamRole and AssumeRoleArn, plus BucketName and FolderLocation are copied into new 312
    /// objects.
    /// </summary>
    static IEnumerable<AmazonS3StorageImportRequestLegacy312> CreateAmazonS3StorageImportRequests(
        IEnumerable<AmazonS3StorageImportRequestLegacy300> enumerableStorageImportRequestLegacy)
    {
        var amazonS3StorageImportRequests = new List<AmazonS3StorageImportRequestLegacy312>();
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            // The request-level ClientId is regenerated here as well, while Id and Name keep the
            // legacy values.
            var amazonS3StorageImportRequest = new AmazonS3StorageImportRequestLegacy312()
            {
                AmazonS3Credentials = new AmazonSdkCredentialsLegacy312()
                {
                    ServiceUrl = o.AmazonS3Credentials.ServiceUrl,
                    AccessKeyId = o.AmazonS3Credentials.AccessKeyId,
                    SecretAccessKey = o.AmazonS3Credentials.SecretAccessKey,
                    RegionEndpoint = o.AmazonS3Credentials.RegionEndpoint,
                    UseIamRole = o.AmazonS3Credentials.UseIamRole,
                    AssumeRoleArn = o.AmazonS3Credentials.AssumeRoleArn
                },
                AmazonS3Source = new AmazonS3SourceLegacy312()
                {
                    BucketName = o.AmazonS3Source.BucketName,
                    FolderLocation = o.AmazonS3Source.FolderLocation
                },
                AmazonS3StorageType = o.AmazonS3StorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            amazonS3StorageImportRequests.Add(amazonS3StorageImportRequest);
        });
        return amazonS3StorageImportRequests;
    }

    /// <summary>
    /// Maps S3-compatible entries onto the same AmazonSdkCredentialsLegacy312 and
    /// AmazonS3SourceLegacy312 types used for AmazonS3 entries. Only ServiceUrl, AccessKeyId,
    /// SecretAccessKey and RegionEndpoint are assigned. UseIamRole and AssumeRoleArn keep whatever
    /// the 312 credential type initializes them to.
    /// </summary>
    static IEnumerable<S3CompatibleStorageImportRequestLegacy312> CreateS3CompatibleStorageImportRequests(
        IEnumerable<S3CompatibleStorageImportRequestLegacy300> enumerableStorageImportRequestLegacy)
    {
        var amazonS3StoragesImportRequests = new List<S3CompatibleStorageImportRequestLegacy312>();
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            // The target property names are S3Compatible*, but the nested objects reuse the
            // AmazonS3 312 types, so both storage kinds serialize credentials and sources with one
            // layout.
            var amazonS3StorageImportRequest = new S3CompatibleStorageImportRequestLegacy312()
            {
                S3CompatibleCredentials = new AmazonSdkCredentialsLegacy312()
                {
                    ServiceUrl = o.S3CompatibleCredentials.ServiceUrl,
                    AccessKeyId = o.S3CompatibleCredentials.AccessKeyId,
                    SecretAccessKey = o.S3CompatibleCredentials.SecretAccessKey,
                    RegionEndpoint = o.S3CompatibleCredentials.RegionEndpoint,
                },
                S3CompatibleSource = new AmazonS3SourceLegacy312()
                {
                    BucketName = o.S3CompatibleSource.BucketName,
                    FolderLocation = o.S3CompatibleSource.FolderLocation
                },
                S3CompatibleStorageType = o.S3CompatibleStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            amazonS3StoragesImportRequests.Add(amazonS3StorageImportRequest);
        });
        return amazonS3StoragesImportRequests;
    }

    /// <summary>
    /// For OneDrive entries, TenantId, ClientId and ClientSecret of the credentials and the source
    /// Group are copied. The credential ClientId is kept, while the request's own ClientId is
    /// regenerated.
    /// </summary>
    static IEnumerable<OneDriveStorageImportRequestLegacy312> CreateOneDriveStorageImportRequests(
        IEnumerable<OneDriveStorageImportRequestLegacy300> enumerableStorageImportRequestLegacy)
    {
        var oneDriveStorageImportRequests = new List<OneDriveStorageImportRequestLegacy312>();
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            var oneDriveStorageImportRequest = new OneDriveStorageImportRequestLegacy312()
            {
                OneDriveCredentials = new OneDriveCredentialsLegacy312()
                {
                    TenantId = o.OneDriveCredentials.TenantId,
                    ClientId = o.OneDriveCredentials.ClientId,
                    ClientSecret = o.OneDriveCredentials.ClientSecret
                },
                OneDriveSource = new OneDriveSourceLegacy312()
                {
                    Group = o.OneDriveSource.Group
                },
                OneDriveStorageType = o.OneDriveStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            oneDriveStorageImportRequests.Add(oneDriveStorageImportRequest);
        });
        return oneDriveStorageImportRequests;
    }

    /// <summary>
    /// For Azure blob entries, TenantId, ClientId, ClientSecret, StorageAccount and the source
    /// Container are copied. AzureBlobStorageType is passed through as-is rather than rebuilt.
    /// </summary>
    static IEnumerable<AzureBlobStorageImportRequestLegacy312> CreateAzureBlobStorageImportRequests(
        IEnumerable<AzureBlobStorageImportRequestLegacy300> enumerableStorageImportRequestLegacy)
    {
        var azureBlobStorageImportRequests = new List<AzureBlobStorageImportRequestLegacy312>();
        enumerableStorageImportRequestLegacy.ForEach(o =>
        {
            var azureBlobStorageImportRequest = new AzureBlobStorageImportRequestLegacy312()
            {
                AzureBlobCredentials = new AzureBlobCredentialsLegacy312()
                {
                    TenantId = o.AzureBlobCredentials.TenantId,
                    ClientId = o.AzureBlobCredentials.ClientId,
                    ClientSecret = o.AzureBlobCredentials.ClientSecret,
                    StorageAccount = o.AzureBlobCredentials.StorageAccount
                },
                AzureBlobSource = new AzureBlobSourceLegacy312()
                {
                    Container = o.AzureBlobSource.Container
                },
                AzureBlobStorageType = o.AzureBlobStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            azureBlobStorageImportRequests.Add(azureBlobStorageImportRequest);
        });
        return azureBlobStorageImportRequests;
    }
    
     /// <summary>
     /// AzureFiles entries are rebuilt with the shared SmbCredentialsLegacy312 and
     /// SmbSourceLegacy312 types. User, Password, Server and SharePath are copied.
     /// </summary>
     static IEnumerable<AzureFilesStorageImportRequestLegacy312> CreateAzureFileStorageImportRequests(
        IEnumerable<AzureFilesStorageImportRequestLegacy300> enumerableStoragesLegacy)
    {
        var azureFilesStorageImportRequests = new List<AzureFilesStorageImportRequestLegacy312>();
        enumerableStoragesLegacy.ForEach(o =>
        {
            var imports = new AzureFilesStorageImportRequestLegacy312()
            {
                AzureFilesCredentials = new SmbCredentialsLegacy312()
                {
                    User = o.AzureFilesCredentials.User,
                    Password = o.AzureFilesCredentials.Password,
                    Server = o.AzureFilesCredentials.Server
                },
                AzureFilesSource = new SmbSourceLegacy312()
                {
                    SharePath = o.AzureFilesSource.SharePath
                },
                AzureFilesStorageType = o.AzureFilesStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            azureFilesStorageImportRequests.Add(imports);
        });
        return azureFilesStorageImportRequests;
    }

    /// <summary>
    /// Same shape as the AzureFiles mapping and also targets SmbCredentialsLegacy312 and
    /// SmbSourceLegacy312. Only the property names on the request differ.
    /// </summary>
    static IEnumerable<DellIsilonStorageImportRequestLegacy312> CreateDellIsilonStorageImportRequests(
        IEnumerable<DellIsilonStorageImportRequestLegacy300> enumerableStoragesLegacy)
    {
        var dellIsilonStorageImportRequests = new List<DellIsilonStorageImportRequestLegacy312>();
        enumerableStoragesLegacy.ForEach(o =>
        {
            var imports = new DellIsilonStorageImportRequestLegacy312()
            {
                DellIsilonCredentials = new SmbCredentialsLegacy312()
                {
                    User = o.DellIsilonCredentials.User,
                    Password = o.DellIsilonCredentials.Password,
                    Server = o.DellIsilonCredentials.Server
                },
                DellIsilonSource = new SmbSourceLegacy312()
                {
                    SharePath = o.DellIsilonSource.SharePath
                },
                DellIsilonStorageType = o.DellIsilonStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            dellIsilonStorageImportRequests.Add(imports);
        });
        return dellIsilonStorageImportRequests;
    }

    /// <summary>
    /// For plain SMB entries, the storage type is read from and written to
    /// SmbCompatibleStorageType, unlike the other mappers, whose property name matches the storage
    /// kind.
    /// </summary>
    static IEnumerable<SmbStorageImportRequestLegacy312> CreateSmbStorageImportRequests(
        IEnumerable<SmbStorageImportRequestLegacy300> enumerableStoragesLegacy)
    {
        var smbStorageStorageImportRequests = new List<SmbStorageImportRequestLegacy312>();
        enumerableStoragesLegacy.ForEach(o =>
        {
            var imports = new SmbStorageImportRequestLegacy312()
            {
                SmbCredentials = new SmbCredentialsLegacy312()
                {
                    User = o.SmbCredentials.User,
                    Password = o.SmbCredentials.Password,
                    Server = o.SmbCredentials.Server
                },
                SmbSource = new SmbSourceLegacy312()
                {
                    SharePath = o.SmbSource.SharePath
                },
                SmbCompatibleStorageType = o.SmbCompatibleStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            smbStorageStorageImportRequests.Add(imports);
        });
        return smbStorageStorageImportRequests;
    }

    /// <summary>
    /// Copies AccessKeyId, AccessKeySecret, Endpoint, FolderLocation and BucketName.
    /// UpgradeImportConfig substitutes an empty list when the section is missing, so an input
    /// without AlibabaCloudStorages yields an empty list here.
    /// </summary>
    static IEnumerable<AlibabaCloudStorageImportRequestLegacy312> CreateAlibabaCloudStorageImportRequests(
        IEnumerable<AlibabaCloudStorageImportRequestLegacy300> enumerableStoragesLegacy)
    {
        var alibabaCloudStorageStorageImportRequests = new List<AlibabaCloudStorageImportRequestLegacy312>();
        enumerableStoragesLegacy.ForEach(o =>
        {
            var imports = new AlibabaCloudStorageImportRequestLegacy312()
            {
                AlibabaCloudCredentials = new AlibabaCloudCredentialsLegacy312()
                {
                    AccessKeyId = o.AlibabaCloudCredentials.AccessKeyId,
                    AccessKeySecret = o.AlibabaCloudCredentials.AccessKeySecret,
                    Endpoint = o.AlibabaCloudCredentials.Endpoint
                },
                AlibabaCloudSource = new AlibabaCloudSourceLegacy312()
                {
                    FolderLocation = o.AlibabaCloudSource.FolderLocation,
                    BucketName = o.AlibabaCloudSource.BucketName
                },
                AlibabaCloudStorageType = o.AlibabaCloudStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            alibabaCloudStorageStorageImportRequests.Add(imports);
        });
        return alibabaCloudStorageStorageImportRequests;
    }

    /// <summary>
    /// The credentials hold a single Json string, which is copied unchanged along with the source
    /// FolderLocation and BucketName. As with AlibabaCloud, a missing GoogleCloudStorages section
    /// arrives here as an empty list and produces an empty list.
    /// </summary>
    static IEnumerable<GoogleCloudStorageImportRequestLegacy312> CreateGoogleCloudStorageImportRequests(
        IEnumerable<GoogleCloudStorageImportRequestLegacy300> enumerableStoragesLegacy)
    {
        var googleCloudStorageStorageImportRequests = new List<GoogleCloudStorageImportRequestLegacy312>();
        enumerableStoragesLegacy.ForEach(o =>
        {
            var imports = new GoogleCloudStorageImportRequestLegacy312()
            {
                GoogleCloudCredentials = new GoogleCloudCredentialsLegacy312()
                {
                    Json = o.GoogleCloudCredentials.Json
                },
                GoogleCloudSource = new GoogleCloudSourceLegacy312()
                {
                    FolderLocation = o.GoogleCloudSource.FolderLocation,
                    BucketName = o.GoogleCloudSource.BucketName
                },
                GoogleCloudStorageType = o.GoogleCloudStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = Guid.NewGuid().ToString(),
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };
            googleCloudStorageStorageImportRequests.Add(imports);
        });
        return googleCloudStorageStorageImportRequests;
    }

    /// <summary>
    /// Returns null for a missing Smtp section. Otherwise all twelve fields, including Password,
    /// Port, SecureSocketOption and IgnoreCertWarnings, are copied one to one.
    /// </summary>
    static SmtpLegacy312 GetSmtpConfig(SmtpLegacy300 smtpLegacy)
    {
        if (smtpLegacy == null) return null;
        return new SmtpLegacy312()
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
    /// Copies each core entry's Id, CorePoolId, Url, Ip, ApiKey, Timeout, UserAgent and
    /// WorkflowRule unchanged. CorePoolId is copied without any lookup against the pools built by
    /// GetCorePools.
    /// </summary>
    static IEnumerable<MetaDefenderCoreLegacy312> GetMetaDefenderCores(
        IEnumerable<MetaDefenderCoreLegacy300> metaDefenderCoreLegacy)
    {
        var metaDefenderCores = new List<MetaDefenderCoreLegacy312>();
        // Each element is dereferenced directly, so a null element inside the list would throw.
        metaDefenderCoreLegacy.ForEach(m =>
        {
            var metaDefenderCoreLegacyToAdd = new MetaDefenderCoreLegacy312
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
            metaDefenderCores.Add(metaDefenderCoreLegacyToAdd);
        });
        return metaDefenderCores;
    }

    /// <summary>
    /// Core pools carry only Id and Name, and both are copied. Because Ids stay unchanged, the
    /// CorePoolId values copied by GetMetaDefenderCores and CreateCurrentScanConfig still refer to
    /// the same pools.
    /// </summary>
    static IEnumerable<CorePoolLegacy312> GetCorePools(IEnumerable<CorePoolLegacy300> corePoolLegacyList)
    {
        var corePooList = new List<CorePoolLegacy312>();
        corePoolLegacyList.ForEach(m =>
        {
            var metaDefenderCoreLegacyToAdd = new CorePoolLegacy312
            {
                Id = m.Id,
                Name = m.Name
            };
            corePooList.Add(metaDefenderCoreLegacyToAdd);
        });
        return corePooList;
    }

    /// <summary>
    /// Returns null for a missing section. Once the section exists, BlockedFileNotificationsConfig,
    /// GeneratedReportNotificationsConfig and UserRequestNotificationsConfig must all be non-null,
    /// because each is dereferenced directly.
    /// </summary>
    static EmailNotificationsConfigLegacy312 GetEmailNotificationsConfig(
        EmailNotificationsConfigLegacy300 emailNotificationsConfigLegacy)
    {
        if (emailNotificationsConfigLegacy == null) return null;
        // For blocked-file and generated-report notifications, IsEnabled and RecipientsType are
        // copied. For user requests, only IsEnabled is copied.
        return new EmailNotificationsConfigLegacy312()
        {
            Id = emailNotificationsConfigLegacy.Id,
            BlockedFileNotificationsConfig = new BlockedFileNotificationsConfigLegacy312()
            {
                IsEnabled = emailNotificationsConfigLegacy.BlockedFileNotificationsConfig.IsEnabled,
                RecipientsType = emailNotificationsConfigLegacy.BlockedFileNotificationsConfig.RecipientsType
            },
            GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfigLegacy312()
            {
                IsEnabled = emailNotificationsConfigLegacy.GeneratedReportNotificationsConfig.IsEnabled,
                RecipientsType = emailNotificationsConfigLegacy.GeneratedReportNotificationsConfig.RecipientsType
            },
            UserRequestNotificationsConfig = new UserRequestNotificationsConfigLegacy312()
            {
                IsEnabled = emailNotificationsConfigLegacy.UserRequestNotificationsConfig.IsEnabled
            }
        };
    }

    /// <summary>
    /// Rebuilds a storage's scan settings in the 312 shape. CorePoolId and the real-time IsEnabled
    /// and StartDate are copied, while HandlingType is always Polling and is not read from the
    /// legacy object. FileTaggingConfig, DeepCdrConfig and BlockingStrategy are assigned as-is. The
    /// allowed, blocked and sanitized remediation branches are each rebuilt with their own
    /// MoveRemediationStorageConfigLegacy312. The blocked branch also keeps
    /// BlockedFileHandlingType, and both ConfigurableBlockingStrategy flags are copied. A null
    /// object anywhere along these chains throws NullReferenceException.
    /// </summary>
    static ScanConfigLegacy312 CreateCurrentScanConfig(ScanConfigLegacy300 scanConfigLegacy) => new()
    {
        CorePoolId = scanConfigLegacy.CorePoolId,
        RealTimeScanConfig = new RealTimeScanConfigLegacy312()
        {
            IsEnabled = scanConfigLegacy.RealTimeScanConfig.IsEnabled,
            StartDate = scanConfigLegacy.RealTimeScanConfig.StartDate,
            HandlingType = models.RealTimeHandlingType.Polling,
        },
        PostActionsScanConfig = new PostActionsScanConfigLegacy312()
        {
            FileTaggingConfig = scanConfigLegacy.PostActionsScanConfig.FileTaggingConfig,
            DeepCdrConfig = scanConfigLegacy.PostActionsScanConfig.DeepCdrConfig,
            MoveDeleteRemediationConfig = new MoveDeleteRemediationConfigLegacy312
            {
                AllowedFileRemediationConfig = new AllowedFileRemediationConfigLegacy312
                {
                    IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                        .AllowedFileRemediationConfig.IsEnabled,
                    MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy312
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
                BlockedFileRemediationConfig = new BlockedFileRemediationConfigLegacy312
                {
                    BlockedFileHandlingType = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                        .BlockedFileRemediationConfig.BlockedFileHandlingType,
                    IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                        .BlockedFileRemediationConfig.IsEnabled,
                    MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy312
                    {
                        StorageId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.MoveRemediationStorageConfig.StorageId,
                        UserId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.MoveRemediationStorageConfig.UserId,
                        LocationId = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.MoveRemediationStorageConfig.LocationId,
                        KeepFolderStructure = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                            .BlockedFileRemediationConfig.MoveRemediationStorageConfig.KeepFolderStructure
                    }
                },
                SanitizedFileRemediationConfig = new SanitizedFileRemediationConfigLegacy312()
                {
                    IsEnabled = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig
                        .SanitizedFileRemediationConfig.IsEnabled,
                    MoveRemediationStorageConfig = new MoveRemediationStorageConfigLegacy312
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
                ConfigurableBlockingStrategy = new ConfigurableBlockingStrategyLegacy312
                {
                    ShouldTreatFilesWithSensitiveDataAsBlocked = scanConfigLegacy.PostActionsScanConfig
                        .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                        .ShouldTreatFilesWithSensitiveDataAsBlocked,
                    ShouldTreatFilesWithVulnerabilitiesAsBlocked = scanConfigLegacy.PostActionsScanConfig
                        .MoveDeleteRemediationConfig.ConfigurableBlockingStrategy
                        .ShouldTreatFilesWithVulnerabilitiesAsBlocked
                },
                BlockingStrategy = scanConfigLegacy.PostActionsScanConfig.MoveDeleteRemediationConfig.BlockingStrategy
            }
        }
    };
}
