// Stands in for AWSSDK.SecretsManager's client: GetSecretValue over the service's JSON protocol, signed with SigV4.
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Amazon.Runtime;
using Amazon.SecretsManager.Model;

namespace Amazon.SecretsManager;

public interface IAmazonSecretsManager : IAmazonService, IDisposable
{
    Task<GetSecretValueResponse> GetSecretValueAsync(GetSecretValueRequest request, CancellationToken cancellationToken = default);
}

public class AmazonSecretsManagerClient : IAmazonSecretsManager
{
    private readonly AWSCredentials _credentials;
    private readonly AmazonSecretsManagerConfig _config;
    private readonly HttpClient _http = new();

    public AmazonSecretsManagerClient(AmazonSecretsManagerConfig config) : this(FallbackCredentialsFactory.GetCredentials(), config) { }

    public AmazonSecretsManagerClient(AWSCredentials credentials, AmazonSecretsManagerConfig config)
    {
        _credentials = credentials;
        _config = config;
    }

    public IClientConfig Config => _config;

    public async Task<GetSecretValueResponse> GetSecretValueAsync(GetSecretValueRequest request, CancellationToken cancellationToken = default)
    {
        var body = JsonSerializer.Serialize(new Dictionary<string, string?>
        {
            ["SecretId"] = request.SecretId, ["VersionId"] = request.VersionId, ["VersionStage"] = request.VersionStage
        }.Where(p => p.Value != null).ToDictionary());
        var region = _config.RegionEndpoint?.SystemName ?? _config.AuthenticationRegion ?? "us-east-1";
        var endpoint = new Uri(string.IsNullOrWhiteSpace(_config.ServiceURL) ? $"https://secretsmanager.{region}.amazonaws.com/" : _config.ServiceURL);
        using var message = new HttpRequestMessage(HttpMethod.Post, endpoint)
        {
            Content = new StringContent(body, Encoding.UTF8)
        };
        message.Content.Headers.ContentType = new("application/x-amz-json-1.1");
        message.Headers.Add("X-Amz-Target", "secretsmanager.GetSecretValue");
        Sign(message, endpoint, body, region, await _credentials.GetCredentialsAsync().ConfigureAwait(false));

        using var response = await _http.SendAsync(message, cancellationToken).ConfigureAwait(false);
        // Unlike the SDK, which retries throttling and transient failures and raises a typed
        // exception such as ResourceNotFoundException from the error body, this stub makes a
        // single attempt. On failure it throws a plain AmazonServiceException whose message is the
        // raw response body.
        if (!response.IsSuccessStatusCode)
        {
            var error = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            throw new AmazonServiceException(error, null, ErrorType.Unknown, null, null, response.StatusCode);
        }
        var result = await response.Content.ReadFromJsonAsync<GetSecretValueResponse>(cancellationToken).ConfigureAwait(false);
        result!.HttpStatusCode = response.StatusCode;
        return result;
    }

    private static void Sign(HttpRequestMessage message, Uri endpoint, string body, string region, ImmutableCredentials credentials)
    {
        var now = DateTime.UtcNow;
        var amzDate = now.ToString("yyyyMMdd'T'HHmmss'Z'");
        var date = now.ToString("yyyyMMdd");
        var host = endpoint.IsDefaultPort ? endpoint.Host : $"{endpoint.Host}:{endpoint.Port}";
        message.Headers.Add("X-Amz-Date", amzDate);
        if (credentials.UseToken) message.Headers.Add("X-Amz-Security-Token", credentials.Token);
        var signedHeaders = "content-type;host;x-amz-date;x-amz-target";
        var canonical = $"POST\n{endpoint.AbsolutePath}\n\ncontent-type:application/x-amz-json-1.1\nhost:{host}\nx-amz-date:{amzDate}\n" +
                        $"x-amz-target:secretsmanager.GetSecretValue\n\n{signedHeaders}\n{Hex(SHA256.HashData(Encoding.UTF8.GetBytes(body)))}";
        var scope = $"{date}/{region}/secretsmanager/aws4_request";
        var toSign = $"AWS4-HMAC-SHA256\n{amzDate}\n{scope}\n{Hex(SHA256.HashData(Encoding.UTF8.GetBytes(canonical)))}";
        var key = Encoding.UTF8.GetBytes("AWS4" + credentials.SecretKey);
        foreach (var part in new[] { date, region, "secretsmanager", "aws4_request" }) key = HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(part));
        var signature = Hex(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes(toSign)));
        message.Headers.TryAddWithoutValidation("Authorization",
            $"AWS4-HMAC-SHA256 Credential={credentials.AccessKey}/{scope}, SignedHeaders={signedHeaders}, Signature={signature}");
    }

    private static string Hex(byte[] bytes) => Convert.ToHexString(bytes).ToLowerInvariant();

    public void Dispose() => _http.Dispose();
}
