/*
 * Names the S3 bucket and folder that a legacy storage points at, as its concrete source type.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.import.data;

[DataContract]
public sealed class AmazonS3SourceLegacy214 : StorageSourceLegacy214
{
    [DataMember]
    public string BucketName { get; set; }

    [DataMember]
    public string FolderLocation { get; set; }
}
