/*
 * Points an S3, Secrets Manager or KMS SDK config at an endpoint taken from an
 * AmazonSdkCredentialsMessage. Each method looks up its own key in ServiceUrl and sets ServiceURL
 * when that entry has text; otherwise it resolves RegionEndpoint from the region system name. Only
 * the S3 variant also copies the path-style flag. Each returns the same config instance, typed as
 * the caller's T, so calls can be chained.
 */
using Amazon;
using Amazon.KeyManagementService;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.SecretsManager;

namespace jalridex.mdcs.amazon;

internal static class AmazonS3ConfigExtensions
{
    internal static T ConfigureS3Endpoint<T>(this T config, AmazonSdkCredentialsMessage storageCredentials) where T : AmazonS3Config
    {
        if (storageCredentials.ServiceUrl == null ||
            string.IsNullOrWhiteSpace(storageCredentials.ServiceUrl[ServiceUrlConstants.S3ServiceUrl]))
            config.RegionEndpoint = RegionEndpoint.GetBySystemName(storageCredentials.RegionEndpoint);
        else
            config.ServiceURL = storageCredentials.ServiceUrl[ServiceUrlConstants.S3ServiceUrl];

        // This is applied in both branches, so path-style addressing also holds for region-based
        // endpoints.
        config.ForcePathStyle = storageCredentials.UsePathStyleAddressing;

        return config;
    }

    internal static T ConfigureSecretsManagerEndpoint<T>(this T config,
        AmazonSdkCredentialsMessage storageCredentials) where T : AmazonSecretsManagerConfig
    {
        // Same fallback rule as S3, keyed on secretsManagerServiceUrl.
        if (storageCredentials.ServiceUrl == null ||
            string.IsNullOrWhiteSpace(storageCredentials.ServiceUrl[ServiceUrlConstants.SecretsManagerServiceUrl]))
            config.RegionEndpoint = RegionEndpoint.GetBySystemName(storageCredentials.RegionEndpoint);
        else
            config.ServiceURL = storageCredentials.ServiceUrl[ServiceUrlConstants.SecretsManagerServiceUrl];

        return config;
    }

    internal static T ConfigureKmsEndpoint<T>(this T config,
        AmazonSdkCredentialsMessage storageCredentials) where T : AmazonKeyManagementServiceConfig
    {
        // Same fallback rule, keyed on kmsServiceUrl.
        if (storageCredentials.ServiceUrl == null ||
            string.IsNullOrWhiteSpace(storageCredentials.ServiceUrl[ServiceUrlConstants.KmsServiceUrl]))
            config.RegionEndpoint = RegionEndpoint.GetBySystemName(storageCredentials.RegionEndpoint);
        else
            config.ServiceURL = storageCredentials.ServiceUrl[ServiceUrlConstants.KmsServiceUrl];

        return config;
    }
}
