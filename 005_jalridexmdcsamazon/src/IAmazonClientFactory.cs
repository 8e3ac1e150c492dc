using System.Threading;
using Amazon.Extensions.S3.Encryption;
using Amazon.S3;
using Amazon.SecretsManager;
using jalridex.mdcs.models;

namespace jalridex.mdcs.amazon
{
    /// <summary>
    /// Abstraction over S3 client creation so callers can substitute it in tests.
    /// </summary>
    public interface IAmazonClientFactory
    {
        /// <summary>
        /// Creates an AmazonS3Client instance using data from <see cref="StorageCredentials"/>.
        /// </summary>
        /// <param name="storageCredentials">Amazon credentials</param>
        /// <returns>An <see cref="AmazonS3Client"/> object containing the specified credentials.</returns>
        AmazonS3Client CreateAmazonS3Client(StorageCredentials storageCredentials, CancellationToken cancellationToken = default);

        /// <summary>
        /// Clients for the credentials as the storage messages carry them (secret in clear), through the IAM role
        /// (optionally assuming AssumeRoleArn) when UseIamRole is set, else through the access key pair.
        /// </summary>
        AmazonS3Client CreateAmazonS3Client(AmazonSdkCredentialsMessage credentials, CancellationToken cancellationToken = default);

        Task<IAmazonSecretsManager> CreateAmazonSecretsManager(AmazonSdkCredentialsMessage credentials, CancellationToken cancellationToken = default);

        Task<AmazonS3EncryptionClientV2> CreateAmazonEncryptionClientV2(AmazonSdkCredentialsMessage credentials,
            EncryptionMaterials encryptionMaterials, CancellationToken cancellationToken = default);
    }
}
