/*
 * Pairs the base file-discovery details with the S3 object listing entry they describe, so both
 * can be serialized as a data contract.
 */
using System.Runtime.Serialization;
using Amazon.S3.Model;
using jalridex.mdcs.models;

namespace jalridex.mdcs.amazon
{
    [DataContract()]
    public sealed class AmazonS3FileDiscoveryDetails : FileDiscoveryDetails
    {
        [DataMember]
        public S3Object AmazonFile { get; set; }
    }
}
