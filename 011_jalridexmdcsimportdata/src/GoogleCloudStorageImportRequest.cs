/*
 * Google Cloud storage import request; as a sealed record it compares by value across storage
 * type, credentials and source.
 */
namespace jalridex.mdcs.import.data ;

using Newtonsoft.Json;
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

[DataContract]
public sealed record GoogleCloudStorageImportRequest : StorageImportRequest
{
    [DataMember]
    public GoogleCloudStorageType GoogleCloudStorageType { get; init; }

    [DataMember]
    public GoogleCloudCredentials GoogleCloudCredentials { get; init; }

    [DataMember]
    public GoogleCloudSource GoogleCloudSource { get; init; }
}
