/*
 * Wraps the CM8 console HTTP API under {serverApi}/console: registration-code exchange, detach,
 * config hash, get and put, vPack check and upload, and status, health and license reports. Each
 * call builds its URL, takes a named client from the factory and sends one request. Except for
 * ConvertRegCodeAsync and DetachAsync, each call returns the key from the response's new-api-key
 * header, so the caller must keep the latest non-null key and send it as api-key on the next call.
 * ConvertRegCodeAsync turns a registration code into the first key. Server and network failures
 * are logged and turned into null or false results, not thrown.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using jalridex.mdcs.common;

namespace jalridex.mdss.ocm;

/// <summary>
/// Carries one Hash value; because it is required, an object initializer that leaves it out does
/// not compile.
/// </summary>
internal sealed class LicenseChanged
{
    public required string Hash { get; init; }
}

/// <summary>
/// Implements <see cref="ICm8ApiClient"/> using v8 API paths.
/// </summary>
public sealed class Cm8ApiClient : ICm8ApiClient
{
    /// <summary>
    /// A fresh client is taken from this factory inside each call rather than stored, so the class
    /// holds no per-request state besides the factory.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;

    // CM8 API uses camelCase for all JSON properties (e.g. configPaths, allConfigsPushed).
    private static readonly JsonSerializerOptions CamelCaseOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
    /// <summary>
    /// Response header read by ExtractNewApiKey; a non-blank value there is the key the caller must
    /// use from then on.
    /// </summary>
    private const string NewApiKeyHeader = "new-api-key";
    private const string ApiKeyHeader = "api-key";
    private const string RegCodeHeader = "reg-code";
    /// <summary>
    /// Sent on the config requests and read back from the regCode and vPack-check responses.
    /// </summary>
    private const string VersionHeader = "version";
    private const string ProductTypeHeader = "product-type";
    private const string JsonMediaType = "application/json";

    public Cm8ApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    // ---------------------------------------------------------------------------
    // URL helpers
    // ---------------------------------------------------------------------------

    private static string BaseUrl(string serverApi)
        => $"{serverApi}/console";

    /// <summary>
    /// Takes the first value of new-api-key. It returns null when the header is absent, empty or
    /// only whitespace, so callers can treat null as "keep the current key".
    /// </summary>
    private static string? ExtractNewApiKey(HttpResponseMessage response)
    {
        if (response.Headers.TryGetValues(NewApiKeyHeader, out var values))
        {
            var val = values.FirstOrDefault();
            if (!string.IsNullOrWhiteSpace(val))
                return val;
        }
        return null;
    }

    // ---------------------------------------------------------------------------
    // GET /console/{product}/{deployment_id}/regCode
    // Returns both the API key and the MDSS version string from the response headers.
    // CM8 sets both `new-api-key` and `version` on this response.
    // ---------------------------------------------------------------------------

    public async Task<Cm8EnrollResponse?> ConvertRegCodeAsync(
        string serverApi, string regCode, string deploymentId, CancellationToken ct)
    {
        // Throws before any request is built if cancellation was already requested.
        ct.ThrowIfCancellationRequested();

        // For serverApi S and deploymentId D the URL is S/console/<ProductNameShort>/D/regCode. A
        // malformed serverApi makes new Uri throw here, outside the try, so the error reaches the
        // caller instead of becoming null.
        var url = new Uri($"{BaseUrl(serverApi)}/{EnvironmentVariable.ProductNameShort}/{deploymentId}/regCode");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, url);
        // The registration code goes in a header, not the path or body.
        requestMessage.AddHeader(RegCodeHeader, regCode);
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);

            // A 2xx status alone is not enough. The new-api-key header must be present, or the
            // call returns null as if it had failed. The version header is optional and may stay
            // null.
            if (response.IsSuccessStatusCode)
            {
                var newApiKey = ExtractNewApiKey(response);
                if (newApiKey == null)
                {
                    Serilog.Log.Error("ConvertRegCodeAsync: CM8 returned 200 but no new-api-key header (server: {ServerApi})", serverApi);
                    return null;
                }
                string? version = null;
                if (response.Headers.TryGetValues(VersionHeader, out var versionValues))
                    version = versionValues.FirstOrDefault();
                return new Cm8EnrollResponse { ApiKey = newApiKey, Version = version };
            }

            // On a non-success status the body is read only so it can be logged; the caller gets
            // null either way.
            var body = await response.Content.ReadAsStringAsync(ct);
            Serilog.Log.Error("ConvertRegCodeAsync HTTP {StatusCode} from CM8 (server: {ServerApi}): {Body}",
                (int)response.StatusCode, serverApi, body);
            return null;
        }
        catch (Exception ex)
        {
            // Any exception raised while sending or reading ends up here, including cancellation
            // after the first check, and is logged and returned as null.
            Serilog.Log.Error(ex, "ConvertRegCodeAsync failed to reach CM8 server: {ServerApi}", serverApi);
            return null;
        }
    }

    // ---------------------------------------------------------------------------
    // POST /console/{deployment_id}/detach
    // ---------------------------------------------------------------------------

    public async Task DetachAsync(string serverApi, string apiKey, string deploymentId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Same base URL but without the product segment: S/console/D/detach.
        var url = new Uri(BaseUrl(serverApi) + "/" + deploymentId + "/detach");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);

            // A failed detach is only logged and the method returns normally, so callers cannot
            // tell success from a rejected request.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Warning("DetachAsync returned {StatusCode}: {Body}", (int)response.StatusCode, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "DetachAsync failed to reach CM8 server: {ServerApi}", serverApi);
        }
    }

    // ---------------------------------------------------------------------------
    // HEAD /console/{deployment_id}/{config_number}/config
    // ---------------------------------------------------------------------------

    public async Task<(string? ETag, string? NewApiKey)> HeadConfigHashAsync(
        string serverApi, string apiKey, string deploymentId, int configNumber, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var url = new Uri($"{BaseUrl(serverApi)}/{deploymentId}/{configNumber}/config");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Head, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);
        // The version header comes from the MDSS_VERSION environment variable and falls back to
        // "1.0.0" when it is unset.
        requestMessage.AddHeader(VersionHeader, Environment.GetEnvironmentVariable("MDSS_VERSION") ?? "1.0.0");
        requestMessage.AddHeader(ProductTypeHeader, EnvironmentVariable.ProductNameShort);
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            // The key is read before the status is checked, so a rotated key is passed back even
            // on 404 or other error statuses.
            var newApiKey = ExtractNewApiKey(response);

            if (response.IsSuccessStatusCode)
            {
                string? etag = null;
                // EntityTagHeaderValue.Tag keeps the surrounding quotes, so the quotes are
                // trimmed. For example, an ETag tag of "abc" in quotes becomes abc.
                if (response.Headers.ETag != null)
                    etag = response.Headers.ETag.Tag?.Trim('"');
                return (etag, newApiKey);
            }

            // A 404 is treated as "no config at this number": it returns no hash and logs no
            // warning.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return (null, newApiKey);

            Serilog.Log.Warning("HeadConfigHashAsync HTTP {StatusCode} for config {ConfigNumber} (server: {ServerApi})",
                (int)response.StatusCode, configNumber, serverApi);
            return (null, newApiKey);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "HeadConfigHashAsync failed for config {ConfigNumber} (server: {ServerApi})",
                configNumber, serverApi);
            // On an exception both values are null, so the caller keeps its current key.
            return (null, null);
        }
    }

    // ---------------------------------------------------------------------------
    // GET /console/{deployment_id}/{config_number}/config
    // ---------------------------------------------------------------------------

    public async Task<(OcmConfigs? Config, string? NewApiKey)> GetConfigAsync(
        string serverApi, string apiKey, string deploymentId, int configNumber, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var url = new Uri($"{BaseUrl(serverApi)}/{deploymentId}/{configNumber}/config");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);
        requestMessage.AddHeader(VersionHeader, Environment.GetEnvironmentVariable("MDSS_VERSION") ?? "1.0.0");
        requestMessage.AddHeader(ProductTypeHeader, EnvironmentVariable.ProductNameShort);
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var newApiKey = ExtractNewApiKey(response);
            // The body is read before the status check so that the same text serves both parsing
            // on success and the warning log on failure.
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
            {
                // The body is parsed only on a 2xx status. Any other status returns a null config
                // alongside whatever key came back.
                var config = JsonParser<OcmConfigs>.Deserialize(body);
                return (config, newApiKey);
            }

            Serilog.Log.Warning("GetConfigAsync HTTP {StatusCode} for config {ConfigNumber} (server: {ServerApi}): {Body}",
                (int)response.StatusCode, configNumber, serverApi, body);
            return (null, newApiKey);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "GetConfigAsync failed for config {ConfigNumber} (server: {ServerApi})",
                configNumber, serverApi);
            return (null, null);
        }
    }

    // ---------------------------------------------------------------------------
    // PUT /console/{deployment_id}/{config_number}/config
    // Returns the new API key from the response headers.
    // ---------------------------------------------------------------------------

    public async Task<string?> PutConfigAsync(
        string serverApi, string apiKey, string deploymentId, int configNumber, OcmConfigs config, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var url = new Uri($"{BaseUrl(serverApi)}/{deploymentId}/{configNumber}/config");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Put, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);
        requestMessage.AddHeader(VersionHeader, Environment.GetEnvironmentVariable("MDSS_VERSION") ?? "1.0.0");
        requestMessage.AddHeader(ProductTypeHeader, EnvironmentVariable.ProductNameShort);
        // The body is serialized with camelCase names before the try block, so a serialization
        // failure propagates to the caller instead of being logged.
        requestMessage.Content = new StringContent(
            JsonSerializer.Serialize(config, CamelCaseOptions) ?? string.Empty,
            new MediaTypeHeaderValue(JsonMediaType));
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var newApiKey = ExtractNewApiKey(response);

            // A rejected PUT is only logged. The return value carries the rotated key in both
            // cases, so it does not signal whether the config was accepted.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Warning("PutConfigAsync HTTP {StatusCode} for config {ConfigNumber} (server: {ServerApi}): {Body}",
                    (int)response.StatusCode, configNumber, serverApi, body);
            }

            return newApiKey;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PutConfigAsync failed for config {ConfigNumber} (server: {ServerApi})",
                configNumber, serverApi);
            return null;
        }
    }

    // ---------------------------------------------------------------------------
    // GET /console/{deployment_id}/vpack/upload — check vPack version
    // Returns whether vPack exists, its version, and the new API key.
    // ---------------------------------------------------------------------------

    public async Task<(bool Exists, string? Version, string? NewApiKey)> CheckVPackVersionAsync(
        string serverApi, string apiKey, string deploymentId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // Same path as UploadVPackAsync; here a GET is used to ask for the current vPack.
        var url = new Uri(BaseUrl(serverApi) + "/" + deploymentId + "/vpack/upload");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var newApiKey = ExtractNewApiKey(response);

            // Any non-success status is reported as Exists = false, so a server error looks the
            // same as a missing vPack apart from the log entry.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Warning("CheckVPackVersionAsync HTTP {StatusCode} (server: {ServerApi}): {Body}",
                    (int)response.StatusCode, serverApi, body);
                return (false, null, newApiKey);
            }

            // The vPack version is taken from the response's version header and may be null even
            // when Exists is true.
            string? version = null;
            if (response.Headers.TryGetValues(VersionHeader, out var values))
                version = values.FirstOrDefault();
            return (true, version, newApiKey);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "CheckVPackVersionAsync failed (server: {ServerApi})", serverApi);
            return (false, null, null);
        }
    }

    // ---------------------------------------------------------------------------
    // PUT /console/{deployment_id}/vpack/upload
    // Reads vPack.zip and vPack.yml from ./vPack/ and sends as multipart form.
    // Returns the new API key from the response headers.
    // ---------------------------------------------------------------------------

    public async Task<string?> UploadVPackAsync(string serverApi, string apiKey, string deploymentId, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var url = new Uri(BaseUrl(serverApi) + "/" + deploymentId + "/vpack/upload");
        try
        {
            // Built as a plain HttpRequestMessage with headers added directly. It carries api-key
            // and product-type but no version header.
            using var requestMessage = new HttpRequestMessage(HttpMethod.Put, url);
            requestMessage.Headers.Add(ApiKeyHeader, apiKey);
            requestMessage.Headers.Add(ProductTypeHeader, EnvironmentVariable.ProductNameShort);

            // Both paths are relative, so they resolve against the process's current working
            // directory. Both files are opened before any network call, so a missing file fails
            // the upload without contacting the server.
            await using var zipFileStream = File.OpenRead("./vPack/vPack.zip");
            await using var ymlFileStream = File.OpenRead("./vPack/vPack.yml");

            // The Content-Disposition names on the parts match the form field names, "zip" and
            // "yaml", passed to Add below.
            using var fileContentZip = new StreamContent(zipFileStream);
            fileContentZip.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "zip" };
            using var fileContentYml = new StreamContent(ymlFileStream);
            fileContentYml.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "yaml" };

            using var multipartContent = new MultipartFormDataContent();
            multipartContent.Add(fileContentZip, "zip");
            multipartContent.Add(fileContentYml, "yaml");
            requestMessage.Content = multipartContent;

            // The client is created only after both files opened, so the factory is not touched
            // when a file is missing.
            var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
            using var response = await client.SendAsync(requestMessage, ct);
            var newApiKey = ExtractNewApiKey(response);

            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Error("UploadVPackAsync returned {StatusCode}: {Body}", (int)response.StatusCode, body);
            }

            return newApiKey;
        }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            // Missing files or a missing vPack folder get their own log message; the result is
            // null as for any other failure.
            Serilog.Log.Error(ex, "UploadVPackAsync: vPack files not found");
            return null;
        }
        catch (Exception ex)
        {
            // Any other failure, such as a send or network error, is logged with the server and
            // returns null.
            Serilog.Log.Error(ex, "UploadVPackAsync failed to reach CM8 server: {ServerApi}", serverApi);
            return null;
        }
    }

    // ---------------------------------------------------------------------------
    // POST /console/{deployment_id}/v1/status
    // Returns the new API key from the response headers.
    // ---------------------------------------------------------------------------

    public async Task<string?> PostStatusAsync(
        string serverApi, string apiKey, string deploymentId, bool allConfigsPushed, IEnumerable<string> configPaths, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var url = new Uri(BaseUrl(serverApi) + "/" + deploymentId + "/v1/status");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);

        // Serializes as {"extra":{"allConfigsPushed":...,"configPaths":[...],"status":...}}. For
        // example, allConfigsPushed false gives status "Configurations pending".
        var payload = new
        {
            extra = new
            {
                allConfigsPushed,
                configPaths,
                status = allConfigsPushed ? "All configurations pushed" : "Configurations pending"
            }
        };

        // Serialized before the try block, so configPaths is enumerated here and any exception it
        // throws reaches the caller.
        requestMessage.Content = new StringContent(
            JsonSerializer.Serialize(payload, CamelCaseOptions),
            new MediaTypeHeaderValue(JsonMediaType));
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var newApiKey = ExtractNewApiKey(response);

            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Warning("PostStatusAsync HTTP {StatusCode} (server: {ServerApi}): {Body}",
                    (int)response.StatusCode, serverApi, body);
            }

            // Returned whether or not the POST succeeded; failures are visible only in the log.
            return newApiKey;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PostStatusAsync failed (server: {ServerApi})", serverApi);
            return null;
        }
    }

    // ---------------------------------------------------------------------------
    // POST /console/{deployment_id}/v1/system_status
    // Returns the new API key from the response headers.
    // ---------------------------------------------------------------------------

    public async Task<string?> PostHealthAsync(
        string serverApi, string apiKey, string deploymentId, int healthCode, string[] statusMessages, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var url = new Uri(BaseUrl(serverApi) + "/" + deploymentId + "/v1/system_status");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);
        // Serialized with default options, so the names stay exactly as written:
        // {"extra":{"statusCode":...,"statusMessages":[...]}}.
        var body = new { extra = new { statusCode = healthCode, statusMessages } };
        requestMessage.Content = new StringContent(
            JsonSerializer.Serialize(body),
            new MediaTypeHeaderValue(JsonMediaType));
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var newApiKey = ExtractNewApiKey(response);

            if (!response.IsSuccessStatusCode)
            {
                var respBody = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Warning("PostHealthAsync HTTP {StatusCode} (server: {ServerApi}): {Body}",
                    (int)response.StatusCode, serverApi, respBody);
            }

            // As with the other reports, this is the rotated key or null, not a success flag.
            return newApiKey;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PostHealthAsync failed (server: {ServerApi})", serverApi);
            return null;
        }
    }

    // ---------------------------------------------------------------------------
    // PUT /console/{deployment_id}/license  (CM8 v1 API)
    // Uses `length` (1 = valid, 0 = invalid) together with `queryTime` and `content`.
    // ---------------------------------------------------------------------------

    public async Task<string?> PutLicenseStatusAsync(
        string serverApi, string apiKey, string deploymentId, bool isValid, string licenseContent, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var url = new Uri(BaseUrl(serverApi) + "/" + deploymentId + "/license");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        // isValid maps to length 1 or 0, and queryTime is the Unix time in seconds at the call.
        // For example, an invalid license sends {"length":0,"queryTime":<now>,"content":...}.
        var body = new { length = isValid ? 1 : 0, queryTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), content = licenseContent };
        using var requestMessage = new RestRequest(HttpMethod.Put, url);
        requestMessage.AddHeader(ApiKeyHeader, apiKey);
        requestMessage.Content = new StringContent(
            JsonSerializer.Serialize(body),
            new MediaTypeHeaderValue(JsonMediaType));
        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var newApiKey = ExtractNewApiKey(response);

            if (!response.IsSuccessStatusCode)
            {
                var respBody = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Warning("PutLicenseAsync HTTP {StatusCode} (server: {ServerApi}): {Body}",
                    (int)response.StatusCode, serverApi, respBody);
            }

            // The caller gets the rotated key or null whether or not the license update was
            // accepted.
            return newApiKey;
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PutLicenseAsync failed (server: {ServerApi})", serverApi);
            return null;
        }
    }
}
