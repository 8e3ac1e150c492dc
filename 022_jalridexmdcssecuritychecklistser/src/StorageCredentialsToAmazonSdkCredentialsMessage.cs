using jalridex.mdcs.amazon;
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class StorageCredentialsToAmazonSdkCredentialsMessage
    {
        /// <summary>
        /// Copies the connection fields into a message object. The input must be an
        /// AmazonSdkCredentials instance at runtime. Any other StorageCredentials subtype fails the
        /// cast below with InvalidCastException.
        /// </summary>
        internal static AmazonSdkCredentialsMessage Convert(StorageCredentials storageCredentials)
        {
            var amazonSdkStorageCredentials = (AmazonSdkCredentials)storageCredentials;
            return new AmazonSdkCredentialsMessage
            {
                SecretAccessKey = amazonSdkStorageCredentials.SecretAccessKey,
                AccessKeyId = amazonSdkStorageCredentials.AccessKeyId,
                AssumeRoleArn = amazonSdkStorageCredentials.AssumeRoleArn,
                RegionEndpoint = amazonSdkStorageCredentials.RegionEndpoint,
                ServiceUrl = amazonSdkStorageCredentials.ServiceUrl,
                UseIamRole = amazonSdkStorageCredentials.UseIamRole
            };
        }
    }
}
