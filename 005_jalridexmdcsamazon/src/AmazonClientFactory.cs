/*
 * Builds AWS SDK clients for S3, Secrets Manager and S3 encryption V2 from stored credential
 * objects. The StorageCredentials overload casts the credentials to AmazonS3Credentials. It then
 * either relies on an IAM role, using the SDK's default credentials or a role assumed through STS,
 * or decrypts the stored secret key and builds basic credentials. The AmazonSdkCredentialsMessage
 * overloads pass a setup object to an IGetAmazonClient strategy, and UseIamRole decides which of
 * its two methods runs. The synchronous S3 methods block on that asynchronous work with
 * GetAwaiter().GetResult().
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Extensions.S3.Encryption;
using Amazon.Extensions.S3.Encryption.Primitives;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.SecretsManager;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.models;

namespace jalridex.mdcs.amazon
{
    public sealed class AmazonClientFactory : IAmazonClientFactory
    {
        /// <summary>
        /// Used only to decrypt the stored secret key, and a new AES instance is created for each
        /// decryption.
        /// </summary>
        private readonly IManagedAesFactory _managedAesFactory;

        public AmazonClientFactory(IManagedAesFactory managedAesFactory)
        {
            _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        }

        /// <summary>
        /// Creates an AmazonS3Client instance using data from <see cref="StorageCredentials"/>.
        /// </summary>
        /// <param name="storageCredentials">Amazon credentials</param>
        /// <returns>An <see cref="AmazonS3Client"/> object containing the specified credentials.</returns>
        public AmazonS3Client CreateAmazonS3Client(StorageCredentials storageCredentials, CancellationToken cancellationToken = default)
        {
            if (storageCredentials == null)
            {
                throw new ArgumentNullException(nameof(storageCredentials));
            }

            // Direct cast, so any StorageCredentials that is not AmazonS3Credentials throws
            // InvalidCastException here.
            var amazonS3Credentials = (AmazonS3Credentials)storageCredentials;

            if (amazonS3Credentials.UseIamRole)
            {
                // Blocks the calling thread until any role assumption finishes.
                return GetAmazonS3ClientWithIam(amazonS3Credentials, cancellationToken).GetAwaiter().GetResult();
            }

            // The stored SecretAccessKey is Base64 cipher text and must be decrypted to UTF-8
            // before the SDK can sign requests with it.
            var actualSecretAccessKey = DecryptSecretAccessKey(amazonS3Credentials);
            var basicCredentials = new BasicAWSCredentials(amazonS3Credentials.AccessKeyId, actualSecretAccessKey);
            var amazonS3Config = new AmazonS3Config();

            // A non-blank ServiceUrl takes precedence, and RegionEndpoint is then not set on the
            // config.
            if (string.IsNullOrWhiteSpace(amazonS3Credentials.ServiceUrl))
            {
                amazonS3Config.RegionEndpoint = Amazon.RegionEndpoint.GetBySystemName(amazonS3Credentials.RegionEndpoint);
            }
            else
            {
                amazonS3Config.ServiceURL = amazonS3Credentials.ServiceUrl;
            }

            return new AmazonS3Client(basicCredentials, amazonS3Config);
        }

        /// <summary>
        /// Blocks synchronously on the shared GetClient path instead of returning a task.
        /// </summary>
        public AmazonS3Client CreateAmazonS3Client(AmazonSdkCredentialsMessage credentials, CancellationToken cancellationToken = default) =>
            GetClient(new GetAmazonClient(), new S3ClientSetupInformation(credentials), cancellationToken).GetAwaiter().GetResult();

        /// <summary>
        /// Reuses the S3 setup type because the IAM-or-basic choice depends only on the credentials
        /// message.
        /// </summary>
        public Task<IAmazonSecretsManager> CreateAmazonSecretsManager(AmazonSdkCredentialsMessage credentials, CancellationToken cancellationToken = default) =>
            GetClient(new GetAmazonSecretManagerClient(), new S3ClientSetupInformation(credentials), cancellationToken);

        /// <summary>
        /// KmsType is converted by a numeric enum cast, so the two enums' underlying values must
        /// correspond.
        /// </summary>
        public Task<AmazonS3EncryptionClientV2> CreateAmazonEncryptionClientV2(AmazonSdkCredentialsMessage credentials,
            EncryptionMaterials encryptionMaterials, CancellationToken cancellationToken = default) =>
            GetClient(new GetAmazonEncryptedClient(), new S3EncryptedClientSetupInformation(credentials,
                new EncryptionMaterialsV2(encryptionMaterials.KmsKeyId, (KmsType)encryptionMaterials.KmsType, encryptionMaterials.EncryptionContext)),
                cancellationToken);

        /// <summary>
        /// The only branch point for the message-based overloads: UseIamRole picks the strategy
        /// method, and both return the same client type T.
        /// </summary>
        private static Task<T> GetClient<T>(IGetAmazonClient<T> getAmazonClient, S3ClientSetupInformation setupInformation,
            CancellationToken cancellationToken) where T : IAmazonService =>
            setupInformation.CredentialsMessage.UseIamRole
                ? getAmazonClient.GetClientUsingIamRole(setupInformation, cancellationToken)
                : getAmazonClient.GetClientUsingBasicCredentials(setupInformation, cancellationToken);

        /// <summary>
        /// Decrypts the stored AWS secret access key.
        /// </summary>
        private string DecryptSecretAccessKey(AmazonS3Credentials amazonS3Credentials)
        {
            return _managedAesFactory.CreateManagedAes()
                .DecryptUtf8FromBase64(amazonS3Credentials.SecretAccessKey);
        }

        private static async Task<AmazonS3Client> GetAmazonS3ClientWithIam(AmazonS3Credentials amazonS3Credentials, CancellationToken cancellationToken)
        {
            // Fails fast before any client is created or any network call is made.
            cancellationToken.ThrowIfCancellationRequested();

            var region = Amazon.RegionEndpoint.GetBySystemName(amazonS3Credentials.RegionEndpoint);
            var roleArn = amazonS3Credentials.AssumeRoleArn;

            // With no role to assume, the client uses the region together with the SDK's default
            // credential chain.
            if (string.IsNullOrWhiteSpace(roleArn))
            {
                return new AmazonS3Client(region);
            }

            try
            {
                var assumeRoleRequest = new AssumeRoleRequest
                {
                    RoleArn = roleArn,
                    RoleSessionName = "mdss-session-assumed-role",
                };
                // The STS client is disposed once the call returns, and the temporary credentials
                // it returned go to the S3 client.
                using var client = new AmazonSecurityTokenServiceClient(region);
                var assumeRoleResponse = await client.AssumeRoleAsync(assumeRoleRequest, cancellationToken).ConfigureAwait(false);
                Credentials credentials = assumeRoleResponse.Credentials;
                return new AmazonS3Client(credentials, region);
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, including cancellation during
                // AssumeRoleAsync, and execution falls through to a default-credential client.
                ServiceLogger.LogException(LoggerName.ManagedAmazon, $"An error has occurred during assuming another IAM role. Default IAM Role will be used.", e);
            }

            return new AmazonS3Client(region);
        }
    }
}
