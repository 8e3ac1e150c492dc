using System.Runtime.Serialization;

namespace jalridex.mdss.googlecloud;

/// <summary>
/// Credentials of a Google Cloud Storage account: a service-account key (JSON), or the machine's
/// application default credentials when UseAdc is set.
/// </summary>
[DataContract]
public sealed class GoogleCloudCredentialsMessage
{
    [DataMember]
    public string? Json { get; set; }

    [DataMember]
    public bool UseAdc { get; set; }
}

[DataContract]
public sealed class GoogleCloudSourceMessage
{
    [DataMember]
    public string BucketName { get; set; } = string.Empty;

    [DataMember]
    public string FolderLocation { get; set; } = string.Empty;
}

/// <summary>
/// Storage-specific metadata kept with a discovered object: the folder that holds it.
/// </summary>
[DataContract]
public sealed class GoogleCloudObjectStorageMetadata(string? directory)
{
    [DataMember]
    public string? Directory { get; set; } = directory;
}
