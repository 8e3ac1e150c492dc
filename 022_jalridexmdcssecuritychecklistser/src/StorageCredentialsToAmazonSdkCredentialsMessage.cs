using jalridex.mdcs.amazon;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.security.checklist.service
{
    internal static class StorageCredentialsToAmazonSdkCredentialsMessage
    {
        /// <summary>
        /// Copies the connection fields into a message object. The input must be an
        /// AmazonS3Credentials instance at runtime. Any other StorageCredentials subtype fails the
        /// cast below with InvalidCastException.
        /// </summary>
        internal static AmazonSdkCredentialsMessage Convert(StorageCredentials storageCredentials)
        {
            var amazonSdkStorageCredentials = (AmazonS3Credentials)storageCredentials;
            return new AmazonSdkCredentialsMessage
            {
                // The stored key is AES-encrypted; the message carries it in clear.
                Secret = amazonSdkStorageCredentials.UseIamRole ? null : new ManagedAesFactory().CreateManagedAes().DecryptUtf8FromBase64(amazonSdkStorageCredentials.SecretAccessKey),
                AccessKeyId = amazonSdkStorageCredentials.AccessKeyId,
                AssumeRoleArn = amazonSdkStorageCredentials.AssumeRoleArn,
                RegionEndpoint = amazonSdkStorageCredentials.RegionEndpoint,
                ServiceUrl = new Dictionary<string, string> { [ServiceUrlConstants.S3ServiceUrl] = amazonSdkStorageCredentials.ServiceUrl },
                UseIamRole = amazonSdkStorageCredentials.UseIamRole
            };
        }
    }
}
