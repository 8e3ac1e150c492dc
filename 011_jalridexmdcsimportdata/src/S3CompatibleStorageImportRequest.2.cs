/*
 * S3-compatible storage import request that reuses the Amazon S3 credential and source types,
 * serialized under its own S3Compatible member names.
 */
namespace jalridex.mdcs.import.data ;

using Newtonsoft.Json;
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

[DataContract]
public sealed record S3CompatibleStorageImportRequest : StorageImportRequest
{
    [DataMember]
    public S3CompatibleStorageType S3CompatibleStorageType { get; init; }

    [DataMember]
    public AmazonS3Credentials S3CompatibleCredentials { get; init; }

    [DataMember]
    public AmazonS3Source S3CompatibleSource { get; init; }
}
