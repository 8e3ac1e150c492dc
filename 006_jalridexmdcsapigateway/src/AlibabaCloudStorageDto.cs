using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
///     Html boundary type to deserialize the storage settings for alibaba cloud storage
/// </summary>
[DataContract]
public sealed class AlibabaCloudStorageDto : StorageDto
{
    #region Auto properties

    /// <summary>
    ///     Alibaba cloud endpoint.
    /// </summary>
    [DataMember]
    public string Endpoint
    {
        get; set;
    }

    /// <summary>
    ///     Use a RAM role to authenticate the access to Alibaba cloud storage account instead of AccessKey ID and AccessKey
    ///     Secret.
    /// </summary>
    [DataMember]
    public bool UseRamRole
    {
        get; set;
    }

    /// <summary>
    ///     AccessKey ID of the Alibaba cloud storage account. Can be empty if RAM role is used.
    /// </summary>
    [DataMember]
    public string AccessKeyId
    {
        get; set;
    }

    /// <summary>
    ///     Alibaba cloud bucket name.
    /// </summary>
    [DataMember]
    public string BucketName
    {
        get; set;
    }

    /// <summary>
    ///     Folder location to scan. If empty, the whole bucket will be scanned.
    /// </summary>
    [DataMember]
    public string FolderLocation
    {
        get; set;
    }

    #endregion

    /// <summary>
    /// Parameterless constructor used when the DTO is deserialized from a request.
    /// </summary>
    public AlibabaCloudStorageDto()
    {
    }

    internal AlibabaCloudStorageDto(Storage storage, CorePoolDto corePoolDto) : base(storage, corePoolDto)
    {
        // The casts throw InvalidCastException if the storage's credentials or source are not the
        // Alibaba Cloud types.
        Endpoint = ((AlibabaCloudCredentials)storage.StorageCredentials).Endpoint;
        UseRamRole = ((AlibabaCloudCredentials)storage.StorageCredentials).UseRamRole;
        // The secret key is not copied here, so the secret does not go out through this DTO.
        AccessKeyId = ((AlibabaCloudCredentials)storage.StorageCredentials).AccessKeyId;
        BucketName = ((AlibabaCloudSource)storage.Source).BucketName;
        FolderLocation = ((AlibabaCloudSource)storage.Source).FolderLocation;
    }
}
