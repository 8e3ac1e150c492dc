using System.Runtime.CompilerServices;
using System.Text;
using Amazon.S3;
using jalridex.mdcs.common;

namespace jalridex.mdcs.amazon.Tests;

/// <summary>
/// The moto server (S3, KMS, Secrets Manager) that .ci/servers.sh starts on 127.0.0.1:5000; it takes any key pair.
/// </summary>
internal static class Moto
{
    public const string Url = "http://127.0.0.1:5000";

    [ModuleInitializer]
    internal static void PassPhrase()
    {
        // The AES pass-phrase of 002's ManagedAesFactory comes from the environment (.ci/env.sh); any value does here.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "amazon-tests");
    }

    public static AmazonSdkCredentialsMessage Message(bool pathStyle = true) => new()
    {
        AccessKeyId = "testing", Secret = "testing", RegionEndpoint = "us-east-1", UsePathStyleAddressing = pathStyle,
        ServiceUrl = new Dictionary<string, string>
        {
            [ServiceUrlConstants.S3ServiceUrl] = Url, [ServiceUrlConstants.KmsServiceUrl] = Url, [ServiceUrlConstants.SecretsManagerServiceUrl] = Url
        }
    };

    public static async Task<string> NewBucket(IAmazonS3 s3)
    {
        var bucket = $"b{Guid.NewGuid():N}";
        await s3.PutBucketAsync(bucket);
        return bucket;
    }

    /// <summary>
    /// Creates a secret in moto directly through the Secrets Manager JSON protocol (moto does not check signatures).
    /// </summary>
    public static async Task CreateSecret(string name, string value)
    {
        using var http = new HttpClient();
        using var request = new HttpRequestMessage(HttpMethod.Post, Url + "/")
        {
            Content = new StringContent($$"""{"Name":"{{name}}","SecretString":"{{value}}"}""", Encoding.UTF8)
        };
        request.Content.Headers.ContentType = new("application/x-amz-json-1.1");
        request.Headers.Add("X-Amz-Target", "secretsmanager.CreateSecret");
        request.Headers.TryAddWithoutValidation("Authorization",
            "AWS4-HMAC-SHA256 Credential=testing/20240101/us-east-1/secretsmanager/aws4_request, SignedHeaders=host, Signature=0");
        (await http.SendAsync(request)).EnsureSuccessStatusCode();
    }
}
