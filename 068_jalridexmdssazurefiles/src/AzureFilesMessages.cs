using System.Runtime.Serialization;

namespace jalridex.mdss.azurefiles;

/// <summary>
/// Credentials of an Azure Files account: the storage account and its access key; the share is the storage's own
/// (its source's ShareName), set by the worker before a client is made.
/// </summary>
[DataContract]
public sealed class AzureFilesCredentialsMessage
{
    [DataMember]
    public string AccountName { get; set; } = string.Empty;

    [DataMember]
    public string AccountKey { get; set; } = string.Empty;

    [DataMember]
    public string ShareName { get; set; } = string.Empty;
}

/// <summary>
/// Where in the share a storage starts.
/// </summary>
[DataContract]
public sealed class AzureFilesSourceMessage
{
    [DataMember]
    public string ShareName { get; set; } = string.Empty;

    [DataMember]
    public string FolderLocation { get; set; } = string.Empty;
}

/// <summary>
/// Storage-specific metadata kept with a discovered Azure Files object (none so far).
/// </summary>
[DataContract]
public sealed class AzureFilesObjectStorageMetadata
{
}
