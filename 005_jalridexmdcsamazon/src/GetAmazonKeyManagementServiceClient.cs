/*
 * Builds AWS KMS clients in two ways: a role path that assumes a role when an ARN is given, and a
 * basic path that uses the access key and secret from the credentials message. Only the role path
 * resolves a region endpoint from the region name and service URL; the basic path takes its
 * endpoint settings from ConfigureKmsEndpoint.
 */
using Amazon.KeyManagementService;
using Amazon.Runtime;

namespace jalridex.mdcs.amazon;



/// <summary>
/// This class is responsible for get amazon clients.
/// </summary>
public sealed class GetAmazonKeyManagementServiceClient : BaseAmazonClientIam, IGetAmazonClient<AmazonKeyManagementServiceClient>
{
    public async Task<AmazonKeyManagementServiceClient> GetClientUsingIamRole(
        S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default)
    {
        var regionEndpoint = RegionEndpointHelper.GetRegionEndpoint(s3ClientSetupInformation.CredentialsMessage.RegionEndpoint,
            s3ClientSetupInformation.CredentialsMessage.ServiceUrl);
        var assumeRoleArn = s3ClientSetupInformation.CredentialsMessage.AssumeRoleArn;
        var configuration = GetConfig<MdssAmazonKeyManagementServiceConfig>(regionEndpoint, s3ClientSetupInformation.CredentialsMessage);

        // A blank or whitespace ARN skips STS entirely, so the client relies on the SDK's default
        // credential lookup.
        if (string.IsNullOrWhiteSpace(assumeRoleArn))
        {
            return new AmazonKeyManagementServiceClient(configuration);
        }

        //NOTE: Role can only be available with role and session time duration
        var response = await AssumeRole(assumeRoleArn, GetConfig<MdssAmazonSecurityTokenServiceConfig>(regionEndpoint, 
            s3ClientSetupInformation.CredentialsMessage), cancellationToken);
        // Temporary credentials from the assumed role are used when a response comes back. A null
        // response gives a configuration-only client.
        return response is not null
            ? new AmazonKeyManagementServiceClient(response.Credentials, configuration)
            : new AmazonKeyManagementServiceClient(configuration);
    }

    public async Task<AmazonKeyManagementServiceClient> GetClientUsingBasicCredentials(
        S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default)
    {
        var keyManagementServiceCredentialsMessage = s3ClientSetupInformation.CredentialsMessage;
        var basicAwsCredentials = new BasicAWSCredentials(keyManagementServiceCredentialsMessage.AccessKeyId,
            keyManagementServiceCredentialsMessage.Secret);

        // The endpoint comes from the credentials message through ConfigureKmsEndpoint, not from
        // the region endpoint resolved in the role path.
        var mdssAmazonConfig = new MdssAmazonKeyManagementServiceConfig()
            .ConfigureKmsEndpoint(keyManagementServiceCredentialsMessage);

        // Task.FromResult wraps a client that is built synchronously.
        return await Task.FromResult(new AmazonKeyManagementServiceClient(basicAwsCredentials, mdssAmazonConfig));
    }
}
