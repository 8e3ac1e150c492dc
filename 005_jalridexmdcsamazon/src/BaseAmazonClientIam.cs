/*
 * A base class for IAM-based clients with two helpers. GetConfig builds a region-bound SDK config
 * whose concrete type is chosen by comparing T with four known config types; any other T gets an
 * MdssAmazonS3Config. For Secrets Manager, KMS and both S3 configs, a non-blank service URL from
 * the credentials is set after the region. AssumeRole calls STS with a role ARN and returns the
 * response, or null after logging if the call fails.
 */
using Amazon;
using Amazon.Extensions.S3.Encryption;
using Amazon.KeyManagementService;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.SecretsManager;
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;
using jalridex.mdcs.common;
using Serilog;

namespace jalridex.mdcs.amazon;

public class BaseAmazonClientIam
{
    /// <summary>
    /// T must match one of the checked types or accept an MdssAmazonS3Config; otherwise the final
    /// cast throws InvalidCastException.
    /// </summary>
    protected static T GetConfig<T>(RegionEndpoint region, AmazonSdkCredentialsMessage credentials) where T : ClientConfig
    {
        if (typeof(T) == typeof(MdssAmazonSecretsManagerConfig))
        {
            var secretsManagerConfig = new MdssAmazonSecretsManagerConfig { RegionEndpoint = region };

            // Unlike the extension methods, this indexes ServiceUrl without a null check, so the
            // map must be non-null and contain the key.
            if (!string.IsNullOrWhiteSpace(credentials.ServiceUrl[ServiceUrlConstants.SecretsManagerServiceUrl]))
                secretsManagerConfig.ServiceURL = credentials.ServiceUrl[ServiceUrlConstants.SecretsManagerServiceUrl];

            // The cast goes through object because a concrete config cannot be cast straight to an
            // unconstrained generic T.
            return (T)(object)secretsManagerConfig;
        }

        if (typeof(T) == typeof(MdssAmazonKeyManagementServiceConfig))
        {
            var kmsConfig = new MdssAmazonKeyManagementServiceConfig { RegionEndpoint = region };

            if (!string.IsNullOrWhiteSpace(credentials.ServiceUrl[ServiceUrlConstants.KmsServiceUrl]))
                kmsConfig.ServiceURL = credentials.ServiceUrl[ServiceUrlConstants.KmsServiceUrl];

            return (T)(object)kmsConfig;
        }

        if (typeof(T) == typeof(MdssAmazonS3CryptoConfigurationV2))
        {
            // SecurityProfile.V2 with ObjectMetadata storage keeps the encryption envelope in the
            // object's metadata rather than in a separate instruction file.
            var s3CryptoConfig = new MdssAmazonS3CryptoConfigurationV2(SecurityProfile.V2)
            {
                RegionEndpoint = region,
                StorageMode = CryptoStorageMode.ObjectMetadata,
                ForcePathStyle = credentials.UsePathStyleAddressing
            };

            if (!string.IsNullOrWhiteSpace(credentials.ServiceUrl[ServiceUrlConstants.S3ServiceUrl]))
                s3CryptoConfig.ServiceURL = credentials.ServiceUrl[ServiceUrlConstants.S3ServiceUrl];

            return (T)(object)s3CryptoConfig;
        }

        if (typeof(T) == typeof(MdssAmazonSecurityTokenServiceConfig))
        {
            // STS has no key in ServiceUrlConstants, so it gets the region only.
            var stsConfig = new MdssAmazonSecurityTokenServiceConfig { RegionEndpoint = region };
            return (T)(object)stsConfig;
        }

        // Default: MdssAmazonS3Config
        var s3Config = new MdssAmazonS3Config { RegionEndpoint = region, ForcePathStyle = credentials.UsePathStyleAddressing };

        if (!string.IsNullOrWhiteSpace(credentials.ServiceUrl[ServiceUrlConstants.S3ServiceUrl]))
            s3Config.ServiceURL = credentials.ServiceUrl[ServiceUrlConstants.S3ServiceUrl];

        return (T)(object)s3Config;
    }

    protected static async Task<AssumeRoleResponse?> AssumeRole(
        string assumeRoleArn,
        MdssAmazonSecurityTokenServiceConfig configuration,
        CancellationToken cancellationToken)
    {
        // This is checked outside the try block, so cancellation before the call surfaces as an
        // exception. Cancellation during AssumeRoleAsync is caught below and yields null.
        cancellationToken.ThrowIfCancellationRequested();

        try
        {
            var request = new AssumeRoleRequest
            {
                RoleArn = assumeRoleArn,
                RoleSessionName = "mdss-session-assumed-role"
            };

            // The client is disposed when the method exits, after the response has been awaited.
            using var client = new AmazonSecurityTokenServiceClient(configuration);

            var response = await client.AssumeRoleAsync(request, cancellationToken);

            return response;
        }
        catch (Exception ex)
        {
            Log.Error(
                ex,
                "({LibraryName}) An error has occurred during assuming another IAM role ({AssumeIamRole}). Default IAM Role will be used.",
                LoggerName.Library,
                assumeRoleArn);

            // A null result tells the caller to keep the default IAM role, as the log message
            // says.
            return null;
        }
    }
}
