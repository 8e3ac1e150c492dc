/*
 * Connection settings for Amazon S3 storage: endpoint, key pair, region, an optional role to
 * assume, and a flag to use an IAM role.
 */
namespace jalridex.mdcs.models
{
    public sealed class AmazonS3Credentials : StorageCredentials
    {
        public string ServiceUrl { get; set; }
        public string AccessKeyId { get; set; }
        public string SecretAccessKey { get; set; }
        public string RegionEndpoint { get; set; }
        public string AssumeRoleArn { get; set; }
        public bool UseIamRole { get; set; }
    }
}
