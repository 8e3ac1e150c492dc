using System.Runtime.Serialization;

namespace jalridex.mdss.alibaba;

/// <summary>
/// Credentials of an Alibaba Cloud OSS account: an access key pair and the region endpoint.
/// </summary>
[DataContract]
public sealed class AlibabaCloudCredentialsMessage
{
    [DataMember]
    public string? AccessKeyId { get; set; }

    [DataMember]
    public string? AccessKeySecret { get; set; }

    [DataMember]
    public string? Endpoint { get; set; }

    [DataMember]
    public bool UseRamRole { get; set; }
}

[DataContract]
public sealed class AlibabaCloudSourceMessage
{
    [DataMember]
    public string BucketName { get; set; } = string.Empty;

    [DataMember]
    public string? FolderLocation { get; set; }
}

/// <summary>
/// Storage-specific metadata kept with a discovered object: the folder that holds it.
/// </summary>
[DataContract]
public sealed class AlibabaCloudObjectStorageMetadata(string directory)
{
    [DataMember]
    public string Directory { get; set; } = directory;
}
