/*
 * Converts batches of per-provider import requests into matching storage model objects, with one
 * static method per provider type. Every method has the same shape: a null batch yields an empty
 * sequence, and otherwise each request is projected lazily into a new storage object. That object
 * carries the request's id, name, client id, scan configuration, credentials and provider source,
 * plus a storage type cast from the request's own type field. The methods share no state, so they
 * can be called in any order.
 */
using System.Collections.Generic;
using System.Linq;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

/// <summary>
/// Holds no fields, so each mapper depends only on its argument.
/// </summary>
public static class StorageImportRequestToStorages
{
    /// <summary>
    /// Box is the only provider here whose missing source is replaced, so every BoxStorage produced
    /// has a non-null Source.
    /// </summary>
    public static IEnumerable<BoxStorage> CreateBoxStorages(IEnumerable<BoxStorageImportRequest> boxStorageImportRequests)
    {
        // Select is deferred, so the mapping runs only when the caller enumerates the result, and
        // enumerating it twice builds two separate sets of BoxStorage objects. A null input
        // short-circuits through ?. to the empty sequence, and a request with a null BoxSource
        // gets a freshly constructed default BoxSource.
        return boxStorageImportRequests?.Select(o => new BoxStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.BoxSource ?? new BoxSource(),
            StorageCredentials = o.BoxCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.BoxStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<BoxStorage>();
    }
    
    /// <summary>
    /// Unlike the Box mapper, this one copies a null AmazonS3Source through unchanged onto the
    /// storage.
    /// </summary>
    public static IEnumerable<AmazonS3Storage> CreateAmazonS3Storages(IEnumerable<AmazonS3StorageImportRequest> amazonS3StorageImportRequests)
    {
        // The type field is converted only by the explicit cast, and no lookup or validation of
        // the value happens here.
        return amazonS3StorageImportRequests?.Select(o => new AmazonS3Storage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.AmazonS3Source,
            StorageCredentials = o.AmazonS3Credentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.AmazonS3StorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<AmazonS3Storage>();
    }

    /// <summary>
    /// A null sequence returns Enumerable.Empty rather than null, so callers can enumerate the
    /// result without a null check.
    /// </summary>
    public static IEnumerable<SmbCompatibleStorage> CreateSmbCompatibleStorages(
        IEnumerable<SmbStorageImportRequest> smbStorageImportRequests)
    {
        return smbStorageImportRequests?.Select(o => new SmbCompatibleStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.SmbSource,
            StorageCredentials = o.SmbCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.SmbCompatibleStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<SmbCompatibleStorage>();
    }
    
    /// <summary>
    /// Source, credentials and scan configuration are assigned as given, so a null on the request
    /// stays null on the DellIsilonStorage.
    /// </summary>
    public static IEnumerable<DellIsilonStorage> CreateDellIsilonStorages(
        IEnumerable<DellIsilonStorageImportRequest> dellIsilonStorageImportRequests)
    {
        return dellIsilonStorageImportRequests?.Select(o => new DellIsilonStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.DellIsilonSource,
            StorageCredentials = o.DellIsilonCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.DellIsilonStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<DellIsilonStorage>();
    }

    /// <summary>
    /// A batch of three Azure Files requests yields three AzureFilesStorage objects in the same
    /// order, each keeping its request's Id and ClientId.
    /// </summary>
    public static IEnumerable<AzureFilesStorage> CreateAzureFilesStorages(
        IEnumerable<AzureFilesStorageImportRequest> azureFilesStorageImportRequests)
    {
        return azureFilesStorageImportRequests?.Select(o => new AzureFilesStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.AzureFilesSource,
            StorageCredentials = o.AzureFilesCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.AzureFilesStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<AzureFilesStorage>();
    }
    
    /// <summary>
    /// Empty input gives empty output, and each AzureBlobStorage is created only as the caller
    /// reaches it during enumeration.
    /// </summary>
    public static IEnumerable<AzureBlobStorage> CreateAzureBlobStorages(
        IEnumerable<AzureBlobStorageImportRequest> azureBlobStorageImportRequests)
    {
        return azureBlobStorageImportRequests?.Select(o => new AzureBlobStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.AzureBlobSource,
            StorageCredentials = o.AzureBlobCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.AzureBlobStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<AzureBlobStorage>();
    }
    
    /// <summary>
    /// OneDrive requests map field for field, and only the type value goes through a conversion,
    /// the StorageType cast.
    /// </summary>
    public static IEnumerable<OneDriveStorage> CreateOneDriveStorages(
        IEnumerable<OneDriveStorageImportRequest> oneDriveStorageImportRequests)
    {
        return oneDriveStorageImportRequests?.Select(o => new OneDriveStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.OneDriveSource,
            StorageCredentials = o.OneDriveCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.OneDriveStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<OneDriveStorage>();
    }
    
    /// <summary>
    /// The result's order and count follow the input exactly: one S3CompatibleStorage per request,
    /// with nothing filtered or merged.
    /// </summary>
    public static IEnumerable<S3CompatibleStorage> CreateS3CompatibleStorages(
        IEnumerable<S3CompatibleStorageImportRequest> s3CompatibleStorageImportRequests)
    {
        return s3CompatibleStorageImportRequests?.Select(o => new S3CompatibleStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.S3CompatibleSource,
            StorageCredentials = o.S3CompatibleCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.S3CompatibleStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<S3CompatibleStorage>();
    }
    
    /// <summary>
    /// No deduplication happens, so two requests with the same Id produce two AlibabaCloudStorage
    /// objects with that Id.
    /// </summary>
    public static IEnumerable<AlibabaCloudStorage> CreateAlibabaCloudStorages(
        IEnumerable<AlibabaCloudStorageImportRequest> alibabaCloudStorageImportRequests)
    {
        return alibabaCloudStorageImportRequests?.Select(o => new AlibabaCloudStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.AlibabaCloudSource,
            StorageCredentials = o.AlibabaCloudCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.AlibabaCloudStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<AlibabaCloudStorage>();
    }
    
    /// <summary>
    /// Last of the provider mappers; like most of the others, it leaves a null GoogleCloudSource
    /// null on the resulting storage.
    /// </summary>
    public static IEnumerable<GoogleCloudStorage> CreateGoogleCloudStorages(
        IEnumerable<GoogleCloudStorageImportRequest> googleCloudStorageImportRequests)
    {
        return googleCloudStorageImportRequests?.Select(o => new GoogleCloudStorage()
        {
            Id = o.Id,
            Name = o.Name,
            Source = o.GoogleCloudSource,
            StorageCredentials = o.GoogleCloudCredentials,
            ScanConfig = o.ScanConfig,
            StorageType = (StorageType)o.GoogleCloudStorageType,
            ClientId = o.ClientId
        }) ?? Enumerable.Empty<GoogleCloudStorage>();
    }
}
