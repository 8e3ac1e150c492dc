/*
 * Exercises the Amazon layer against a local S3-compatible endpoint at Moto.Url. Each test builds
 * a client, either from stored credentials or from the message Moto.Message returns. It makes a
 * fresh bucket with Moto.NewBucket so tests never share objects, then checks behaviour through
 * real SDK calls: paged listing, path-style addressing, client-side encryption with a KMS key,
 * reading secrets, mapping service errors and presigning links. The last two classes test plain
 * helpers for region resolution and folder paths with inline data.
 */
using Amazon.KeyManagementService.Model;
using Amazon.S3;
using Amazon.S3.Model;
using jalridex.mdcs.common;
using jalridex.mdcs.models;
using Xunit;

namespace jalridex.mdcs.amazon.Tests;

public class AmazonClientFactoryTests
{
    /// <summary>
    /// One factory serves every test; it gets a ManagedAesFactory, the same type the credential
    /// test uses to encrypt the secret, so the factory can turn it back.
    /// </summary>
    private readonly AmazonClientFactory _factory = new(new ManagedAesFactory());

    /// <summary>
    /// Reads the whole object body as text; disposing the reader also disposes the response stream.
    /// </summary>
    private static async Task<string> Read(GetObjectResponse response)
    {
        using var reader = new StreamReader(response.ResponseStream);
        return await reader.ReadToEndAsync();
    }

    [Fact]
    public async Task CreateAmazonS3Client_FromStoredCredentials_DecryptsTheSecretAndUsesTheServiceUrl()
    {
        var credentials = new AmazonS3Credentials
        {
            AccessKeyId = "testing", ServiceUrl = Moto.Url, RegionEndpoint = "us-east-1",
            SecretAccessKey = new ManagedAesFactory().CreateManagedAes().EncryptUtf8ToBase64("testing")
        };
        using var s3 = _factory.CreateAmazonS3Client(credentials);
        var bucket = await Moto.NewBucket(s3);
        for (var i = 0; i < 3; i++) await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = $"k{i}", ContentBody = "x" });

        // Three keys with MaxKeys 2 give two pages: k0 and k1 first, then k2 through the
        // continuation token.
        var page = await s3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket, MaxKeys = 2 });
        var next = await s3.ListObjectsV2Async(new ListObjectsV2Request { BucketName = bucket, ContinuationToken = page.NextContinuationToken });

        // Listing returns keys in order, so the two pages join to k0, k1, k2 only if the token
        // resumes right after k1.
        Assert.Equal(["k0", "k1", "k2"], page.S3Objects.Concat(next.S3Objects).Select(o => o.Key));
    }

    [Fact]
    public async Task CreateAmazonS3Client_FromMessage_UsesTheS3ServiceUrlWithPathStyle()
    {
        using var s3 = _factory.CreateAmazonS3Client(Moto.Message());
        var bucket = await Moto.NewBucket(s3);
        await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "a/b.txt", ContentBody = "hello" });

        // Config is exposed as the general client config, so it is cast to AmazonS3Config to read
        // ForcePathStyle.
        Assert.True(((AmazonS3Config)s3.Config).ForcePathStyle);
        Assert.Equal("hello", await Read(await s3.GetObjectAsync(bucket, "a/b.txt")));
    }

    [Fact]
    public async Task CreateAmazonEncryptionClientV2_StoresCiphertextAndReadsBackThePlaintext()
    {
        var message = Moto.Message();
        // The KMS client is built from the same message, so the key is created on the same
        // endpoint the encryption client will call.
        using var kms = await new GetAmazonKeyManagementServiceClient().GetClientUsingBasicCredentials(new S3ClientSetupInformation(message));
        var key = await kms.CreateKeyAsync(new CreateKeyRequest());
        using var s3 = _factory.CreateAmazonS3Client(message);
        var bucket = await Moto.NewBucket(s3);

        using var encrypted = await _factory.CreateAmazonEncryptionClientV2(message,
            new EncryptionMaterials(key.KeyMetadata.KeyId, new Dictionary<string, string> { ["purpose"] = "test" }));
        await encrypted.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "secret.txt", ContentBody = "top secret" });

        // The plain client sees the stored bytes, which must differ from the text, so encryption
        // happened before upload; the encrypting client must then give the text back.
        Assert.NotEqual("top secret", await Read(await s3.GetObjectAsync(bucket, "secret.txt")));
        Assert.Equal("top secret", await Read(await encrypted.GetObjectAsync(new GetObjectRequest { BucketName = bucket, Key = "secret.txt" })));
    }

    [Fact]
    public async Task CreateAmazonSecretsManager_ReadsSecretsFromTheSecretsManagerServiceUrl()
    {
        // Format N gives 32 hex digits with no dashes, so each run has its own secret name.
        var name = $"s{Guid.NewGuid():N}";
        await Moto.CreateSecret(name, "kms-key-id");

        using var secrets = await _factory.CreateAmazonSecretsManager(Moto.Message());
        var secret = await secrets.GetSecretValueAsync(new() { SecretId = name });

        Assert.Equal("kms-key-id", secret.SecretString);
    }

    [Fact]
    public async Task ServiceErrors_MapToTheirErrorCode()
    {
        using var s3 = _factory.CreateAmazonS3Client(Moto.Message());

        // A bucket named from a new Guid cannot exist, so the call throws an S3 exception, which
        // ToErrorCode must map to NoSuchBucket.
        var error = await Assert.ThrowsAsync<AmazonS3Exception>(() => s3.GetObjectAsync($"missing{Guid.NewGuid():N}", "k"));

        Assert.Equal(AmazonServiceExceptionCode.NoSuchBucket, error.ToErrorCode());
    }
}

public class PresignedUrlServiceTests
{
    [Fact]
    public async Task GeneratePreSignedUrl_GivesAThreeDayGetLinkToTheObject()
    {
        // A named factory is kept because PresignedUrlService is built on it.
        var factory = new AmazonClientFactory(new ManagedAesFactory());
        using var s3 = factory.CreateAmazonS3Client(Moto.Message());
        var bucket = await Moto.NewBucket(s3);
        await s3.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = "report.pdf", ContentBody = "pdf" });

        var url = await new PresignedUrlService(factory).GeneratePreSignedUrl(Moto.Message(), bucket, "report.pdf");

        // Expires is Unix seconds; subtracting now must leave three days within one minute either
        // way.
        var expires = DateTimeOffset.FromUnixTimeSeconds(long.Parse(System.Web.HttpUtility.ParseQueryString(url.Query)["Expires"]!));
        Assert.InRange(expires - DateTimeOffset.UtcNow, TimeSpan.FromDays(3) - TimeSpan.FromMinutes(1), TimeSpan.FromDays(3) + TimeSpan.FromMinutes(1));
        using var http = new HttpClient();
        // The SDK signs links for HTTPS whatever the endpoint's scheme; moto serves plain HTTP (the scheme is not signed).
        Assert.Equal("pdf", await http.GetStringAsync(new UriBuilder(url) { Scheme = "http", Port = url.Port }.Uri));
    }
}

public class RegionEndpointHelperTests
{
    [Theory]
    [InlineData("eu-central-1", "https://s3.us-west-2.amazonaws.com", "eu-central-1")]
    [InlineData("", "https://bucket.s3.eu-west-1.amazonaws.com", "eu-west-1")]
    [InlineData(null, "https://s3-us-west-2.amazonaws.com", "us-west-2")]
    public void GetRegionEndpoint_PrefersTheRegionThenTheS3Url(string? region, string s3Url, string expected)
    {
        // Only the S3 service URL is given, so that URL is the one fallback. The rows show a
        // non-empty region wins over the URL, while an empty or null region falls back to the
        // region in the host, in either the bucket.s3.region or the s3-region form.
        var endpoint = RegionEndpointHelper.GetRegionEndpoint(region, new Dictionary<string, string> { [ServiceUrlConstants.S3ServiceUrl] = s3Url });

        Assert.Equal(expected, endpoint.SystemName);
    }

    [Fact]
    public void GetRegionEndpoint_ThrowsWhenNeitherGivesARegion()
    {
        // An empty region gives nothing and the helper finds no region in Moto.Url, so it must
        // throw ArgumentException.
        Assert.Throws<ArgumentException>(() => RegionEndpointHelper.GetRegionEndpoint("", new Dictionary<string, string> { [ServiceUrlConstants.S3ServiceUrl] = Moto.Url }));
    }
}

public class AmazonSdkSourceMessageExtensionsTests
{
    [Theory]
    [InlineData("reports/2024", false)]
    [InlineData("reports/./2024", true)]
    [InlineData("../reports", true)]
    public void IsFolderLocationIllegal_FlagsRelativePathSegments(string folder, bool illegal)
    {
        // A "." or ".." segment anywhere flags the folder; a plain two-segment path passes.
        Assert.Equal(illegal, new AmazonSdkSourceMessage { FolderLocation = folder }.IsFolderLocationIllegal());
    }
}
