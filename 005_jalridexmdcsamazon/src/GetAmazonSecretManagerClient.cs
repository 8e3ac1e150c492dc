/*
 * Builds Secrets Manager clients, returned as IAmazonSecretsManager, either under an assumed role
 * or with basic access-key credentials. Both methods throw OperationCanceledException before any
 * work if the token is already cancelled. The role path also passes the token on to the role
 * assumption.
 */
using Amazon.Runtime;
using Amazon.SecretsManager;

namespace jalridex.mdcs.amazon;

/// <summary>
/// This class is responsible for get amazon clients.
/// </summary>
public sealed class GetAmazonSecretManagerClient : BaseAmazonClientIam, IGetAmazonClient<IAmazonSecretsManager>
{
    public async Task<IAmazonSecretsManager> GetClientUsingIamRole(
        S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var regionEndpoint = RegionEndpointHelper.GetRegionEndpoint(s3ClientSetupInformation.CredentialsMessage.RegionEndpoint,
            s3ClientSetupInformation.CredentialsMessage.ServiceUrl);
        var assumeRoleArn = s3ClientSetupInformation.CredentialsMessage.AssumeRoleArn;
        var configuration = GetConfig<MdssAmazonSecretsManagerConfig>(regionEndpoint, s3ClientSetupInformation.CredentialsMessage);

        // With no usable ARN, no STS call is made and the SDK resolves credentials itself.
        if (string.IsNullOrWhiteSpace(assumeRoleArn))
        {
            return  new AmazonSecretsManagerClient(configuration);
        }

        //NOTE: Role can only be available with role and session time duration
        var response = await AssumeRole(assumeRoleArn, GetConfig<MdssAmazonSecurityTokenServiceConfig>(regionEndpoint, 
            s3ClientSetupInformation.CredentialsMessage), cancellationToken);
        // A null AssumeRole response falls back to the configuration-only client rather than
        // failing.
        return response is not null
            ? new AmazonSecretsManagerClient(response.Credentials, configuration)
            : new AmazonSecretsManagerClient(configuration);
    }

    public async Task<IAmazonSecretsManager> GetClientUsingBasicCredentials(
        S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var secretManagerCredentialsMessage = s3ClientSetupInformation.CredentialsMessage;
        var basicAwsCredentials = new BasicAWSCredentials(secretManagerCredentialsMessage.AccessKeyId, secretManagerCredentialsMessage.Secret);

        // Applies the credentials message's endpoint settings to a fresh config whose UserAgent is
        // replaced by the MDSS_LOG_IDENTIFIER value when that is set.
        var mdssAmazonConfig = new MdssAmazonSecretsManagerConfig()
                                    .ConfigureSecretsManagerEndpoint(secretManagerCredentialsMessage);
        
        return await Task.FromResult(new AmazonSecretsManagerClient(basicAwsCredentials, mdssAmazonConfig));
    }
}
