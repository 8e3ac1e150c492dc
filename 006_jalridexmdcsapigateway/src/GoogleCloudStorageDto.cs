using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.api.gateway;

/// <summary>
/// Data member names follow the snake_case keys of a Google service account key file, so a key file
/// can be deserialized into this type directly.
/// </summary>
[DataContract]
public sealed class GoogleCloudConfig
{
    [DataMember(Name = "type")]
    public string Type { get; set; } = null!;

    [DataMember(Name = "project_id")]
    public string ProjectId { get; set; } = null!;

    [DataMember(Name = "private_key_id")]
    public string PrivateKeyId { get; set; } = null!;

    /// <summary>
    /// Holds the private key itself, so this type should not be logged or returned in responses.
    /// </summary>
    [DataMember(Name = "private_key")]
    public string PrivateKey { get; set; } = null!;

    [DataMember(Name = "client_email")]
    public string ClientEmail { get; set; } = null!;

    [DataMember(Name = "client_id")]
    public string ClientId { get; set; } = null!;

    [DataMember(Name = "auth_uri")]
    public string AuthUri { get; set; } = null!;

    [DataMember(Name = "token_uri")]
    public string TokenUri { get; set; } = null!;

    [DataMember(Name = "auth_provider_x509_cert_url")]
    public string AuthProvider { get; set; } = null!;

    [DataMember(Name = "client_x509_cert_url")]
    public string Client { get; set; } = null!;
}

/// <summary>
///     Html boundary type to deserialize the storage settings for Google cloud storage
/// </summary>
[DataContract]
public sealed class GoogleCloudStorageDto : StorageDto
{
    #region Auto properties

    /// <summary>
    ///     Use Application Default Credentials (ADC) to authenticate the access to Google cloud storage account instead of
    ///     service account key.
    /// </summary>
    [DataMember]
    public bool UseAdc { get; set; }

    /// <summary>
    ///     Google cloud bucket name.
    /// </summary>
    [DataMember]
    public string BucketName { get; set; } = null!;

    /// <summary>
    ///     Object name in gcs bucket
    /// </summary>
    [DataMember]
    public string FolderLocation { get; set; } = null!;

    #endregion

    public GoogleCloudStorageDto()
    {
    }

    /// <summary>
    /// The casts throw InvalidCastException unless source and credentials are the Google Cloud
    /// types; the key file is never copied into the DTO.
    /// </summary>
    internal GoogleCloudStorageDto(Storage storage, CorePoolDto corePoolDto) : base(storage, corePoolDto)
    {
        BucketName = ((GoogleCloudSource)storage.Source).BucketName;
        FolderLocation = ((GoogleCloudSource)storage.Source).FolderLocation;
        UseAdc = ((GoogleCloudCredentials)storage.StorageCredentials).UseAdc;
    }
}
