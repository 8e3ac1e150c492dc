/*
 * Serialized form of one legacy 300-format Azure blob storage entry: credentials, source, and a
 * storage type that starts as a new instance when the JSON omits it.
 */
using System.Runtime.Serialization;
using jalridex.mdcs.models;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class AzureBlobStorageImportRequestLegacy300 : StorageImportRequestLegacy300
{
    [DataMember]
    public AzureBlobCredentialsLegacy300 AzureBlobCredentials { get; set; }

    [DataMember]
    public AzureBlobSourceLegacy300 AzureBlobSource { get; set; }

    [DataMember]
    public AzureBlobStorageType AzureBlobStorageType { get; set; } = new();
}
