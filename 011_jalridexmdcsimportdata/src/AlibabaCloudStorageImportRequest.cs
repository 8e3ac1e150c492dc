/*
 * Immutable record for an Alibaba Cloud storage import: it adds storage type, credentials and
 * source to the shared import request, and each property is a data member.
 */
namespace jalridex.mdcs.import.data ;

using Newtonsoft.Json;
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

[DataContract]
public sealed record AlibabaCloudStorageImportRequest : StorageImportRequest
{
    [DataMember]
    public AlibabaCloudStorageType AlibabaCloudStorageType { get; init; }

    [DataMember]
    public AlibabaCloudCredentials AlibabaCloudCredentials { get; init; }

    [DataMember]
    public AlibabaCloudSource AlibabaCloudSource { get; init; }
}
