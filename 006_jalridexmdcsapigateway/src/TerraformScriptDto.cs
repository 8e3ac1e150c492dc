/*
 * Carries a script string alongside the storage settings serialized with it. These are the storage
 * id, an enabled flag, a prefix, an assumed role ARN, the region, an access key, a bucket name, an
 * API value and endpoint, and whether an IAM role is used.
 */
using System.Runtime.Serialization;

namespace jalridex.mdcs.api.gateway
{
    [DataContract]
    public sealed class TerraformScriptDto
    {
        [DataMember]
        public string? TerraformScript { get; set; }

        [DataMember]
        public string? StorageId { get; set; }

        [DataMember]
        public bool IsEnabled { get; set; }

        [DataMember]
        public string? Prefix { get; set; }

        [DataMember]
        public string? AssumeRoleArn { get; set; }

        [DataMember]
        public string? Region { get; set; }

        [DataMember]
        public string? AccessKey { get; set; }

        [DataMember]
        public string? BucketName { get; set; }

        [DataMember]
        public string? ApiValue { get; set; }

        [DataMember]
        public string? ApiEndpoint { get; set; }
        
        [DataMember]
        public bool UseIamRole { get; set; }
    }
}
