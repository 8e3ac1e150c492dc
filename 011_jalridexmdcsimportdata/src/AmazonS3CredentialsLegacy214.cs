/*
 * Holds the Amazon S3 connection settings of a legacy storage as data-contract members, and is one
 * of the concrete credential types a StorageLegacy214 can carry.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class AmazonS3CredentialsLegacy214 : StorageCredentialsLegacy214
{
    [DataMember]
    public string ServiceUrl { get; set; }

    [DataMember]
    public string AccessKeyId { get; set; }

    [DataMember]
    public string SecretAccessKey { get; set; }

    [DataMember]
    public string RegionEndpoint { get; set; }

    [DataMember]
    public bool UseIamRole { get; set; }
}
