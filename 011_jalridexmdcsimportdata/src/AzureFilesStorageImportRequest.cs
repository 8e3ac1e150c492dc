/*
 * Record for an Azure Files import whose type, credentials and source are set once at
 * initialization and serialized through the data contract.
 */
namespace jalridex.mdcs.import.data ;

using Newtonsoft.Json;
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

[DataContract]
public sealed record AzureFilesStorageImportRequest : StorageImportRequest
{
    [DataMember]
    public AzureFilesStorageType AzureFilesStorageType { get; init; }

    [DataMember]
    public AzureFilesCredentials AzureFilesCredentials { get; init; }

    [DataMember]
    public AzureFilesSource AzureFilesSource { get; init; }
}
