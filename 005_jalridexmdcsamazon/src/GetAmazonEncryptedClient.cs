/*
 * Builds client-side encrypting S3 clients, either under an assumed role (falling back to the
 * SDK's own credential lookup) or from an access key and secret. Both paths attach a KMS
 * configuration to the crypto configuration and take the encryption materials from the setup
 * information. That setup information must be an S3EncryptedClientSetupInformation, or the cast
 * throws InvalidCastException.
 */
using Amazon.Extensions.S3.Encryption;
using Amazon.KeyManagementService;
using Amazon.Runtime;

namespace jalridex.mdcs.amazon;

/// <summary>
/// This class is responsible for get amazon clients.
/// </summary>
public sealed class GetAmazonEncryptedClient : BaseAmazonClientIam, IGetAmazonClient<AmazonS3EncryptionClientV2>
{
    public async Task<AmazonS3EncryptionClientV2> GetClientUsingIamRole(
        S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default)
    {
        var regionEndpoint = RegionEndpointHelper.GetRegionEndpoint(s3ClientSetupInformation.CredentialsMessage.RegionEndpoint,
            s3ClientSetupInformation.CredentialsMessage.ServiceUrl);
        var assumeRoleArn = s3ClientSetupInformation.CredentialsMessage.AssumeRoleArn;
        var configuration = GetConfig<MdssAmazonS3CryptoConfigurationV2>(regionEndpoint, s3ClientSetupInformation.CredentialsMessage);
        // The KMS endpoint is set before the role check, so the role-based client and the
        // configuration-only client both carry it.
        configuration.KmsConfig = new MdssAmazonKeyManagementServiceConfig().ConfigureKmsEndpoint(s3ClientSetupInformation
                .CredentialsMessage);

        var encryptedClientSetInformation = (S3EncryptedClientSetupInformation)s3ClientSetupInformation;
        var materialValueV2 = encryptedClientSetInformation.EncryptionMaterialsV2;
        // A blank or whitespace ARN skips the role assumption, and the client is built from
        // configuration alone, leaving credential resolution to the SDK.
        if (string.IsNullOrWhiteSpace(assumeRoleArn))
        {
            return new AmazonS3EncryptionClientV2(configuration, materialValueV2);
        }

        //NOTE: Role can only be available with role and session time duration
        var response = await AssumeRole(assumeRoleArn, GetConfig<MdssAmazonSecurityTokenServiceConfig>(regionEndpoint, 
            s3ClientSetupInformation.CredentialsMessage), cancellationToken);
        // A null AssumeRole response falls back to the same configuration-only client instead of
        // failing.
        return response is not null
            ? new AmazonS3EncryptionClientV2(response.Credentials, configuration, materialValueV2)
            : new AmazonS3EncryptionClientV2(configuration, materialValueV2);
    }

    public async Task<AmazonS3EncryptionClientV2> GetClientUsingBasicCredentials(
        S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default)
    {
        var amazonSdkCredentialsMessage = s3ClientSetupInformation.CredentialsMessage;
        var basicAwsCredentials = new BasicAWSCredentials(amazonSdkCredentialsMessage.AccessKeyId, amazonSdkCredentialsMessage.Secret);

        // The V2 profile with ObjectMetadata storage keeps the encryption envelope in the object's
        // metadata rather than in a separate instruction file. The constructor fixes the
        // commitment policy and AES-GCM.
        var mdssAmazonConfig = (new MdssAmazonS3CryptoConfigurationV2(SecurityProfile.V2)
            {
                StorageMode = CryptoStorageMode.ObjectMetadata
            }).ConfigureS3Endpoint(amazonSdkCredentialsMessage);

        mdssAmazonConfig.KmsConfig = new MdssAmazonKeyManagementServiceConfig().ConfigureKmsEndpoint(amazonSdkCredentialsMessage);

        // Task.FromResult wraps a client that is built synchronously.
        return await Task.FromResult(new AmazonS3EncryptionClientV2(basicAwsCredentials, mdssAmazonConfig, 
            ((S3EncryptedClientSetupInformation)s3ClientSetupInformation).EncryptionMaterialsV2));
    }
}
