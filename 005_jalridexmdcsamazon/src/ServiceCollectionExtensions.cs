/*
 * Registers the client factory and one client getter per AWS client type, so consumers can resolve
 * IGetAmazonClient<T> for S3, encrypted S3, Secrets Manager or KMS.
 */
using Microsoft.Extensions.DependencyInjection;
namespace jalridex.mdcs.amazon;

public static class ServiceCollectionExtensions
{
    public static void AddAwsClientDependencies(this IServiceCollection services)
    {
        // The transient lifetime gives each resolution a new instance.
        services.AddTransient<IAmazonClientFactory, AmazonClientFactory>();
        services.AddTransient<IGetAmazonClient<Amazon.Extensions.S3.Encryption.AmazonS3EncryptionClientV2>, GetAmazonEncryptedClient>();
        services.AddTransient<IGetAmazonClient<Amazon.S3.AmazonS3Client>, GetAmazonClient>();
        services.AddTransient<IGetAmazonClient<Amazon.SecretsManager.IAmazonSecretsManager>, GetAmazonSecretManagerClient>();
        services.AddTransient<IGetAmazonClient<Amazon.KeyManagementService.AmazonKeyManagementServiceClient>, GetAmazonKeyManagementServiceClient>();
    }
}
