using Aliyun.OSS;

namespace jalridex.mdss.alibaba;

public interface IAlibabaCloudClientFactory
{
    Task<OssClient> CreateAlibabaCloudClient(AlibabaCloudCredentialsMessage credentials);
}

/// <summary>
/// Builds OSS clients from an access key pair and the account's endpoint.
/// </summary>
public sealed class AlibabaCloudClientFactory : IAlibabaCloudClientFactory
{
    public Task<OssClient> CreateAlibabaCloudClient(AlibabaCloudCredentialsMessage credentials) =>
        Task.FromResult(new OssClient(credentials.Endpoint ?? string.Empty, credentials.AccessKeyId ?? string.Empty, credentials.AccessKeySecret ?? string.Empty));
}

public interface IPresignedUrlService
{
    Task<Uri> GeneratePreSignedUrl(AlibabaCloudCredentialsMessage credentials, string bucketName, string objectKey);
}

/// <summary>
/// Presigned GET links to single objects, valid for three days.
/// </summary>
public sealed class PresignedUrlService(IAlibabaCloudClientFactory alibabaCloudClientFactory) : IPresignedUrlService
{
    public async Task<Uri> GeneratePreSignedUrl(AlibabaCloudCredentialsMessage credentials, string bucketName, string objectKey)
    {
        var client = await alibabaCloudClientFactory.CreateAlibabaCloudClient(credentials).ConfigureAwait(false);
        return client.GeneratePresignedUri(bucketName, objectKey, DateTime.UtcNow.AddDays(3));
    }
}
