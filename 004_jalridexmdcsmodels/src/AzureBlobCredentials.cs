/*
 * Azure Blob storage credentials; every property carries DataMember, so data-contract
 * serialization includes all four of them.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.models;

[DataContract]
public sealed class AzureBlobCredentials : StorageCredentials
{
    [DataMember]
    public string TenantId { get; set; }

    [DataMember]
    public string ClientId { get; set; }

    [DataMember]
    public string ClientSecret { get; set; }

    [DataMember]
    public string StorageAccount { get; set; }
}
