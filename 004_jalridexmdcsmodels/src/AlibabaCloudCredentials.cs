using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

/// <summary>
/// AccessKeySecret is stored encrypted (Base64). With UseRamRole the RAM role is used instead of the key pair.
/// </summary>
[DataContract]
public sealed class AlibabaCloudCredentials : StorageCredentials
{
    [DataMember] public String? AccessKeyId { get; set; }
    [DataMember] public String? AccessKeySecret { get; set; }
    [DataMember] public String? Endpoint { get; set; }
    [DataMember] public Boolean UseRamRole { get; set; }
}
