namespace jalridex.mdcs.import.data ;

using Newtonsoft.Json;
using jalridex.mdcs.common;
using System.Runtime.Serialization;
using jalridex.mdcs.models;

[DataContract]
public sealed record AmazonS3StorageImportRequest : StorageImportRequest
{
    [DataMember]
    public AmazonS3StorageType AmazonS3StorageType { get; init; }

    /// <summary>
    /// Shares AmazonS3Credentials with the S3-compatible request; a change here also alters that
    /// contract.
    /// </summary>
    [DataMember]
    public AmazonS3Credentials AmazonS3Credentials { get; init; }

    [DataMember]
    public AmazonS3Source AmazonS3Source { get; init; }
}
