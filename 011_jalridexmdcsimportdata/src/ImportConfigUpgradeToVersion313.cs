/*
 * Upgrades an import configuration JSON string from its Legacy312 shape to the current
 * ImportExportSettings shape and returns the result as JSON. UpgradeImportConfig first parses the
 * input through GetLegacyImportConfig and then builds each section. Azure Files, Google Cloud and
 * Alibaba Cloud storages are converted by methods in this class. The other storage kinds, core
 * pools, cores, notifications, SMTP and scan settings go through helpers inherited from
 * LegacyToCurrentSettingsUpgrader. Every converted storage keeps its legacy Id, Name and ClientId,
 * and the output is stamped with ImportConfigBreakingChangesVersions.Version313.
 */
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

public sealed class ImportConfigUpgradeToVersion313 : LegacyToCurrentSettingsUpgrader, IImportConfigUpgrade
{
    /// <summary>
    /// Static, so every upgrade writes the same version. System.Version.ToString joins the
    /// version's defined components with dots.
    /// </summary>
    private static readonly System.Version UpgradeVersion = ImportConfigBreakingChangesVersions.Version313;

    public string UpgradeImportConfig(string importConfig)
    {
        var legacyConfig = GetLegacyImportConfig(importConfig);
        
        // Deserializing the literal JSON null gives a null legacyConfig. Each section then
        // receives null through ?., and ActivationKey stays null.
        var currentConfig = new ImportExportSettings
        {
            BoxStorages = CreateBoxStorageImportRequests(legacyConfig?.BoxStorages),
            AmazonS3Storages = CreateAmazonS3StorageImportRequests(legacyConfig?.AmazonS3Storages),
            S3CompatibleStorages = CreateS3CompatibleStorageImportRequests(legacyConfig?.S3CompatibleStorages),
            OneDriveStorages = CreateOneDriveStorageImportRequests(legacyConfig?.OneDriveStorages),
            AzureBlobStorages = CreateAzureBlobStorageImportRequests(legacyConfig?.AzureBlobStorages),
            AzureFilesStorages = CreateAzureFileStorageImportRequests(legacyConfig?.AzureFilesStorages),
            DellIsilonStorages = CreateDellIsilonStorageImportRequests(legacyConfig?.DellIsilonStorages),
            SmbStorages = CreateSmbStorageImportRequests(legacyConfig?.SmbStorages),
            AlibabaCloudStorages = CreateAlibabaCloudStorageImportRequests(legacyConfig?.AlibabaCloudStorages),
            GoogleCloudStorages = CreateGoogleCloudStorageImportRequests(legacyConfig?.GoogleCloudStorages),
            CorePools = GetCorePools(legacyConfig?.CorePools),
            MetaDefenderCores = GetMetaDefenderCores(legacyConfig?.MetaDefenderCores),
            ActivationKey = legacyConfig?.ActivationKey,
            EmailNotificationsConfig = GetEmailNotificationsConfig(legacyConfig?.EmailNotificationsConfig),
            Smtp = GetSmtpConfig(legacyConfig?.Smtp),
            Version = UpgradeVersion.ToString(),
        };

        // Uses default Newtonsoft settings, so null members are written as explicit nulls.
        return JsonConvert.SerializeObject(currentConfig);
    }
    
    /// <summary>
    /// Turns SMB-style Azure Files entries into account-key form by keeping the text after the last
    /// backslash. For example, User AZURE\myacct gives AccountName myacct, and SharePath
    /// \\server\docs gives ShareName docs. A value without a backslash is used whole. The password
    /// becomes the account key.
    /// </summary>
    private static IEnumerable<AzureFilesStorageImportRequest> CreateAzureFileStorageImportRequests(IEnumerable<AzureFilesStorageImportRequestLegacy312> enumerableStoragesLegacy)
    {
        var azureFilesStorageImportRequests = new List<AzureFilesStorageImportRequest>();

        enumerableStoragesLegacy.ForEach(o =>
        {
            // This changes the legacy object's storage type in place. That same instance becomes
            // the new AzureFilesStorageType, so the protocol change carries into the output.
            o.AzureFilesStorageType.ProtocolType = StorageProtocolType.AzureFilesSdk;
            
            var currentAzureFilesStorageImportRequest = new AzureFilesStorageImportRequest()
            {
                AzureFilesCredentials = new AzureFilesCredentials
                {
                    AccountName = o.AzureFilesCredentials.User.Split("\\").Last(),
                    AccountKey = o.AzureFilesCredentials.Password,
                    ShareName = o.AzureFilesSource.SharePath.Split("\\").Last(),
                },
                AzureFilesSource = new AzureFilesSource()
                {
                    FolderLocation = default,
                },
                AzureFilesStorageType = o.AzureFilesStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig),
            };

            azureFilesStorageImportRequests.Add(currentAzureFilesStorageImportRequest);
        });

        return azureFilesStorageImportRequests;
    }
    
    private static IEnumerable<GoogleCloudStorageImportRequest> CreateGoogleCloudStorageImportRequests(IEnumerable<GoogleCloudStorageImportRequestLegacy312> enumerableStoragesLegacy)
    {
        var googleCloudStorageStorageImportRequests = new List<GoogleCloudStorageImportRequest>();

        enumerableStoragesLegacy.ForEach(o =>
        {
            // UseAdc is set to false, so the upgraded entry keeps using the stored JSON
            // credential. The bucket and folder are copied across unchanged.
            var currentGoogleCloudStorageImportRequest = new GoogleCloudStorageImportRequest()
            {
                GoogleCloudCredentials = new GoogleCloudCredentials
                {
                    Json = o.GoogleCloudCredentials.Json,
                    UseAdc = false,
                },
                GoogleCloudSource = new GoogleCloudSource()
                {
                    FolderLocation = o.GoogleCloudSource.FolderLocation,
                    BucketName = o.GoogleCloudSource.BucketName,
                },
                GoogleCloudStorageType = o.GoogleCloudStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };

            googleCloudStorageStorageImportRequests.Add(currentGoogleCloudStorageImportRequest);
        });

        return googleCloudStorageStorageImportRequests;
    }
    
    private static IEnumerable<AlibabaCloudStorageImportRequest> CreateAlibabaCloudStorageImportRequests(IEnumerable<AlibabaCloudStorageImportRequestLegacy312> enumerableStoragesLegacy)
    {
        var alibabaCloudStorageStorageImportRequests = new List<AlibabaCloudStorageImportRequest>();

        enumerableStoragesLegacy.ForEach(o =>
        {
            // UseRamRole is set to false, so the copied endpoint and access key pair stay the
            // credentials in use.
            var currentAlibabaCloudStorageImportRequest = new AlibabaCloudStorageImportRequest()
            {
                AlibabaCloudCredentials = new AlibabaCloudCredentials()
                {
                    AccessKeyId = o.AlibabaCloudCredentials.AccessKeyId,
                    AccessKeySecret = o.AlibabaCloudCredentials.AccessKeySecret,
                    Endpoint = o.AlibabaCloudCredentials.Endpoint,
                    UseRamRole = false
                },
                AlibabaCloudSource = new AlibabaCloudSource()
                {
                    FolderLocation = o.AlibabaCloudSource.FolderLocation,
                    BucketName = o.AlibabaCloudSource.BucketName,
                },
                AlibabaCloudStorageType = o.AlibabaCloudStorageType,
                Id = o.Id,
                Name = o.Name,
                ClientId = o.ClientId,
                ScanConfig = CreateCurrentScanConfig(o.ScanConfig)
            };

            alibabaCloudStorageStorageImportRequests.Add(currentAlibabaCloudStorageImportRequest);
        });

        return alibabaCloudStorageStorageImportRequests;
    }
    
    /// <summary>
    /// Newtonsoft's reader and serialization errors derive from JsonException. Malformed or
    /// mismatched input therefore surfaces as ImportConfigUpgradeException, with the original error
    /// as the inner exception; exceptions of other types pass through unchanged.
    /// </summary>
    private static ImportExportSettingsLegacy312 GetLegacyImportConfig(string configString)
    {
        try
        {
            return JsonConvert.DeserializeObject<ImportExportSettingsLegacy312>(configString);
        }
        catch (JsonException jsonException)
        {
            throw new ImportConfigUpgradeException(
                "The config you have entered does not represent a valid json", jsonException);
        }
    }
}
