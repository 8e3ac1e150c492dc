using jalridex.mdss.alibaba;
using System.Runtime.Serialization;

namespace jalridex.mdss.discovery.alibabacloud.service;

/// <summary>
/// The storage type is always AlibabaCloud. Properties can be renamed, but the DataMember names
/// Source and StorageCredentials must match what producers send.
/// </summary>
[DataContract]
internal sealed class AlibabaCloudStorageMessage(string name, ScanConfigMessage scanConfig, AlibabaCloudSourceMessage alibabaCloudSource, AlibabaCloudCredentialsMessage alibabaCloudCredentials)
    : StorageMessage(name, scanConfig, new StorageTypeMessage(DiscoveryStorageProtocolType.AlibabaCloud))
{
    [DataMember(Name = "Source")]
    public AlibabaCloudSourceMessage AlibabaCloudSource { get; set; } = alibabaCloudSource;

    [DataMember(Name = "StorageCredentials")]
    public AlibabaCloudCredentialsMessage AlibabaCloudCredentials { get; set; } = alibabaCloudCredentials;
}
