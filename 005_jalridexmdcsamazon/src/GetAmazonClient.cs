using Amazon.Runtime;
using Amazon.S3;

namespace jalridex.mdcs.amazon;

/// <summary>
/// This class is responsible for get amazon clients.
/// </summary>
public sealed class GetAmazonClient : BaseAmazonClientIam, IGetAmazonClient<AmazonS3Client>
{
    /// <summary>
    /// Get the client by using assume roles or IAM role.
    /// </summary>
    public async Task<AmazonS3Client> GetClientUsingIamRole(S3ClientSetupInformation s3ClientSetupInformation, CancellationToken cancellationToken = default)
    {
        // Unlike the basic-credentials path, the token is not checked up front; it reaches only
        // the role assumption call.
        var regionEndpoint = RegionEndpointHelper.GetRegionEndpoint(s3ClientSetupInformation.CredentialsMessage.RegionEndpoint,
                s3ClientSetupInformation.CredentialsMessage.ServiceUrl);
        var assumeRoleArn = s3ClientSetupInformation.CredentialsMessage.AssumeRoleArn;
        var configuration = GetConfig<MdssAmazonS3Config>(regionEndpoint, s3ClientSetupInformation.CredentialsMessage);

        // With no role to assume, the client is built from configuration alone, so the SDK picks
        // credentials from the host environment.
        if (string.IsNullOrWhiteSpace(assumeRoleArn))
        {
            return new AmazonS3Client(configuration);
        }

        //NOTE: Role can only be available with role and session time duration
        var response = await AssumeRole(assumeRoleArn, GetConfig<MdssAmazonSecurityTokenServiceConfig>(regionEndpoint, 
            s3ClientSetupInformation.CredentialsMessage), cancellationToken);
        // A null role response falls back to host credentials instead of failing.
        return response is not null
            ? new AmazonS3Client(response.Credentials, configuration)
            : new AmazonS3Client(configuration);
    }

    /// <summary>
    /// Get Client Using Basic Credentials
    /// </summary>
    /// <param name="s3ClientSetupInformation">amazon client information, parameters needed for client setup</param>
    /// <returns>Amazon S3 client</returns>
    public async Task<AmazonS3Client> GetClientUsingBasicCredentials(
        S3ClientSetupInformation s3ClientSetupInformation,
        CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var amazonSdkCredentialsMessage = s3ClientSetupInformation.CredentialsMessage;
        var basicAwsCredentials = new BasicAWSCredentials(amazonSdkCredentialsMessage.AccessKeyId, amazonSdkCredentialsMessage.Secret);

        // Endpoint set from the credentials message only; the region and service URL lookup of the
        // role path is not applied.
        var mdssAmazonConfig = new MdssAmazonS3Config()
                    .ConfigureS3Endpoint(amazonSdkCredentialsMessage);

        // Task.FromResult wraps a synchronous construction; nothing here actually awaits I/O.
        return await Task.FromResult(new AmazonS3Client(basicAwsCredentials, mdssAmazonConfig));
    }
}
