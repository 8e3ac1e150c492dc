/*
 * Carries the Azure tenant, client, secret and storage account of a legacy Azure Blob storage, as
 * one concrete StorageCredentialsLegacy214.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class AzureBlobCredentialsLegacy214 : StorageCredentialsLegacy214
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
