/*
 * Wraps the management server's HTTP API under /fscan/api/v2 for one agent instance: enrollment,
 * token refresh, heartbeat, configuration, vPack upload, license, health and command exchange.
 * Each public method builds a URI from the caller's server base, takes a named client from the
 * injected factory, attaches the agent token in the api-key header, sends, and maps the response
 * to a result. Most methods that return data deserialize success bodies and pass other statuses to
 * HandleNonSuccess, which turns a 401 into Cm10TokenExpiredException and an unmanaged-device 403
 * into Cm10DeviceUnmanagedException. Those two are rethrown, while any other exception is logged
 * and becomes null, false or an empty list. Methods that only push data log non-success statuses
 * and catch whatever the send throws, so their callers get no failure signal. Nothing is kept
 * between calls except the factory and the static serializer options.
 */
using jalridex.mdcs.common;
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;

namespace jalridex.mdss.ocm;

/// <summary>
/// Has no mutable fields, so concurrent calls share only the factory and the static camelCase
/// serializer options.
/// </summary>
public sealed class Cm10ApiClient : ICm10ApiClient
{
    /// <summary>
    /// Supplies the named BasicClient that every request uses; a client is created on each call
    /// rather than stored in a field.
    /// </summary>
    private readonly IHttpClientFactory _httpClientFactory;
    /// <summary>
    /// This is the name of the request header that carries the agent token, not a credential
    /// itself. EnrollAsync is the only request that never sets it.
    /// </summary>
    private const string ApiKey = "api-key";

    /// <summary>
    /// There is no null check here. A null factory fails on the first CreateClient call, which most
    /// methods make outside their try block.
    /// </summary>
    public Cm10ApiClient(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    // ── helpers ──────────────────────────────────────────────────────────────

    private static string BaseUrl(string serverApi) =>
        serverApi + "/fscan/api/v2";

    // ── Instance: info ────────────────────────────────────────────────────────

    public async Task<Cm10InfoResponse?> GetInfoAsync(
        string serverApi,
        string agentToken,
        CancellationToken ct)
    {
        // Checked before any URI or request is built, so a token that is already cancelled throws
        // OperationCanceledException to the caller instead of reaching the catch blocks below;
        // every public method starts this way.
        ct.ThrowIfCancellationRequested();

        // Built outside the try, so a malformed serverApi throws UriFormatException straight to
        // the caller. BaseUrl concatenates plainly: a serverApi of X gives
        // X/fscan/api/v2/instance/info, and a trailing slash on X produces a double slash.
        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/info");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            // The body is read before the status is checked, so the same text is available to the
            // parser on success and to the log on failure.
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<Cm10InfoResponse>.Deserialize(body);

            // Unlike most getters, this one never calls HandleNonSuccess. A 401 or 403 is logged
            // and returns null here instead of raising Cm10TokenExpiredException or
            // Cm10DeviceUnmanagedException.
            Serilog.Log.Warning(
                "GetInfoAsync HTTP {StatusCode} from CM10 (server: {ServerApi}): {Body}",
                (int)response.StatusCode,
                serverApi,
                body);
            return null;
        }
        catch (Cm10DeviceUnmanagedException)
        {
            // These rethrow clauses must stay ahead of catch (Exception), which would otherwise
            // log and swallow the two domain exceptions the caller relies on.
            throw;
        }
        catch (Cm10TokenExpiredException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Any other exception thrown by the send, the body read or the parser lands here,
            // including an OperationCanceledException raised mid-send. So null does not
            // distinguish an unreachable server from a rejected request.
            Serilog.Log.Error(ex, "GetInfoAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return null;
        }
    }

    // ── Enrollment ───────────────────────────────────────────────────────────

    public async Task<Cm10EnrollResponse?> EnrollAsync(
        string serverApi,
        Cm10EnrollRequest request,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/enroll");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, requestUri);
        // The body is serialized before the try, so a serialization exception escapes to the
        // caller rather than being logged. The request object alone forms the JSON body, with no
        // token header.
        SetJsonBody(requestMessage, request);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<Cm10EnrollResponse>.Deserialize(body);

            // HandleNonSuccess may throw on a 401 or an unmanaged-device 403. That throw leaves
            // the try and is rethrown by the clauses below, so the return null that follows runs
            // only when the helper merely logged.
            HandleNonSuccess(serverApi, response, body, nameof(EnrollAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "EnrollAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return null;
        }
    }

    /// <summary>
    /// Returns nothing. Because HandleNonSuccess is not used and the single catch takes every
    /// exception, a 401 or any other failure during the send is only logged.
    /// </summary>
    public async Task UnenrollAsync(string serverApi, string agentToken, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/unenroll");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            // The body is read only on failure, since a successful unenroll needs nothing from it.
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Serilog.Log.Warning("UnenrollAsync returned {StatusCode}: {Body}", (int)response.StatusCode, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "UnenrollAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    // ── Token refresh ────────────────────────────────────────────────────────

    public async Task<Cm10TokenRefreshResponse?> RefreshTokenAsync(
        string serverApi,
        string agentToken,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/token/refresh");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, requestUri);
        // The current token authenticates its own refresh. A 401 here raises
        // Cm10TokenExpiredException, the same as for any other call routed through
        // HandleNonSuccess.
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<Cm10TokenRefreshResponse>.Deserialize(body);

            HandleNonSuccess(serverApi, response, body, nameof(RefreshTokenAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "RefreshTokenAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return null;
        }
    }

    // ── Heartbeat ────────────────────────────────────────────────────────────

    public async Task<Cm10HeartbeatResponse?> SendHeartbeatAsync(
        string serverApi,
        string agentToken,
        string confHash,
        string vconfHash,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/heartbeat");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        // Both hashes travel as headers exactly as passed in; this method neither computes nor
        // compares them.
        requestMessage.AddHeader("conf-hash", confHash);
        requestMessage.AddHeader("vconf-hash", vconfHash);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<Cm10HeartbeatResponse>.Deserialize(body);

            HandleNonSuccess(serverApi, response, body, nameof(SendHeartbeatAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "SendHeartbeatAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return null;
        }
    }

    // ── General config ────────────────────────────────────────────────────────

    public async Task<Cm10GeneralConfig?> GetGeneralConfigAsync(
        string serverApi,
        string agentToken,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/config/general");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<Cm10GeneralConfig>.Deserialize(body);

            HandleNonSuccess(serverApi, response, body, nameof(GetGeneralConfigAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "GetGeneralConfigAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return null;
        }
    }

    // ── vConf ────────────────────────────────────────────────────────────────

    public async Task<Cm10VConfResponse?> GetVConfAsync(
        string serverApi,
        string agentToken,
        string confHash,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/config/vconf");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        // Only conf-hash is sent here, whereas the heartbeat sends both conf-hash and vconf-hash.
        requestMessage.AddHeader("conf-hash", confHash);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<Cm10VConfResponse>.Deserialize(body);

            HandleNonSuccess(serverApi, response, body, nameof(GetVConfAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "GetVConfAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return null;
        }
    }

    // ── Get slot config ───────────────────────────────────────────────────────

    public async Task<OcmConfigs?> GetSlotConfigAsync(
        string serverApi,
        string agentToken,
        string slotName,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // slotName is interpolated into the path without escaping, so it must already be URL-safe:
        // slot a gives .../instance/a/config.
        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/{slotName}/config");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<OcmConfigs>.Deserialize(body);

            // A 404 returns null before HandleNonSuccess runs, so a slot with no config is not
            // logged. Callers still receive the same null as for other failures.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            HandleNonSuccess(serverApi, response, body, nameof(GetSlotConfigAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "GetSlotConfigAsync failed for slot {SlotName} (server: {ServerApi})", slotName, serverApi);
            return null;
        }
    }

    // ── Put slot config ───────────────────────────────────────────────────────

    public async Task<string?> PutSlotConfigAsync(
        string serverApi,
        string agentToken,
        string slotName,
        OcmConfigs config,
        string? currentHash,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/{slotName}/config");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Put, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        // currentHash is nullable and is sent as given, alongside the camelCase JSON body set
        // next.
        requestMessage.AddHeader("hash", currentHash);

        SetJsonBody(requestMessage, config);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
            {
                // The new hash comes from the response's hash header when one is present, taking
                // the first value if several are sent. The body is parsed as ConfigPatchResult
                // only when that header is absent.
                if (response.Headers.TryGetValues("hash", out var responseHashValues))
                    return responseHashValues.FirstOrDefault();

                // A body that parses to null, or a result without a Hash, yields null. Callers
                // cannot tell that apart from a failed request.
                var parsed = JsonParser<ConfigPatchResult>.Deserialize(body);
                return parsed?.Hash;
            }

            HandleNonSuccess(serverApi, response, body, nameof(PutSlotConfigAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PutSlotConfigAsync failed for slot {SlotName} (server: {ServerApi})", slotName, serverApi);
            return null;
        }
    }

    // ── vPack ────────────────────────────────────────────────────────────────

    public async Task<bool> CheckVPackExistsAsync(
        string serverApi,
        string agentToken,
        string vpackVersion,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/vpack");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        // The version to look up goes in the vpackVersion header. The URI is the same one
        // UploadVPackAsync sends its PUT to.
        requestMessage.AddHeader("vpackVersion", vpackVersion);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);

            // Any 2xx status means the package exists and 404 means it does not; the body is not
            // read on either path.
            if (response.IsSuccessStatusCode)
                return true;

            if (response.StatusCode == HttpStatusCode.NotFound)
                return false;

            var body = await response.Content.ReadAsStringAsync(ct);
            HandleNonSuccess(serverApi, response, body, nameof(CheckVPackExistsAsync));
            // Every other outcome, including logged errors and swallowed exceptions, also returns
            // false. A false result therefore means either absent or unknown.
            return false;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "CheckVPackExistsAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return false;
        }
    }

    /// <summary>
    /// Sends ./vPack/vPack.zip and ./vPack/vPack.yml, resolved against the process's current
    /// working directory, as a multipart PUT. Unlike the other methods, it builds a plain
    /// HttpRequestMessage and creates the client inside the try, so a missing file or a factory
    /// failure is logged rather than thrown.
    /// </summary>
    public async Task UploadVPackAsync(
        string serverApi,
        string agentToken,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/vpack");

        try
        {
            using var requestMessage = new HttpRequestMessage(HttpMethod.Put, requestUri);
            requestMessage.Headers.Add(ApiKey, agentToken);

            // Attach the two parts: zip (the package archive) and yaml (the manifest).
            await using var fileStreamZip = File.OpenRead("./vPack/vPack.zip");
            // The streams stay open until the method returns. The using declarations dispose in
            // reverse order, so the response and contents go before the file streams.
            await using var fileStreamYml = File.OpenRead("./vPack/vPack.yml");
            using var fileContentZip = new StreamContent(fileStreamZip);
            fileContentZip.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "zip" };
            using var fileContentYml = new StreamContent(fileStreamYml);
            fileContentYml.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "yaml" };

            // Parts are added in the order zip, then yaml, each under its form field name, and the
            // multipart object becomes the request content.
            using var multipartContent = new MultipartFormDataContent
            {
                { fileContentZip, "zip" },
                { fileContentYml, "yaml" }
            };
            requestMessage.Content = multipartContent;

            var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
            using var response = await client.SendAsync(requestMessage, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                // A non-success status is logged at error level and not surfaced, so the caller
                // cannot tell whether the upload took effect.
                Serilog.Log.Error("UploadVPackAsync returned {StatusCode}: {Body}", (int)response.StatusCode, body);
            }
        }
        catch (FileNotFoundException ex)
        {
            // A missing file or a missing ./vPack directory ends up here before anything is sent,
            // because both files are opened ahead of SendAsync.
            Serilog.Log.Error(ex, "UploadVPackAsync: vPack files not found");
        }
        catch (DirectoryNotFoundException ex)
        {
            Serilog.Log.Error(ex, "UploadVPackAsync: vPack files not found");
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "UploadVPackAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    // ── Instance info ────────────────────────────────────────────────────────

    public async Task PutInstanceInfoAsync(
        string serverApi,
        string agentToken,
        Cm10InstanceInfo info,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // The reported version is read from the MDSS_VERSION environment variable on each call,
        // falling back to 1.0.0 when the variable is unset.
        var version = Environment.GetEnvironmentVariable("MDSS_VERSION") ?? "1.0.0";
        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/info");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Put, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        // The instance type header is fixed to MDSS; the info object itself goes in the camelCase
        // JSON body.
        requestMessage.AddHeader("type", "MDSS");
        requestMessage.AddHeader("version", version);
        SetJsonBody(requestMessage, info);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                // Failures go straight to Cm10ErrorHandler.LogError and skip HandleNonSuccess, so
                // a 401 or 403 never throws here. The health, license, ack and command-result
                // pushes below follow the same pattern.
                Cm10ErrorHandler.LogError(nameof(PutInstanceInfoAsync), serverApi, response, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PutInstanceInfoAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    // ── Health report ─────────────────────────────────────────────────────────

    public async Task PostHealthAsync(
        string serverApi,
        string agentToken,
        Cm10HealthRequest health,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/health");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        SetJsonBody(requestMessage, health);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Cm10ErrorHandler.LogError(nameof(PostHealthAsync), serverApi, response, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PostHealthAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    // ── License ───────────────────────────────────────────────────────────────

    public async Task<(string Content, string Hash)?> GetLicenseAsync(
        string serverApi,
        string agentToken,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/license");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
            {
                var license = JsonParser<Cm10LicenseResponse>.Deserialize(body);
                // Both fields must be present. A success whose body parses to null, or lacks
                // either field, returns null just as a 404 or an error does.
                if (license?.Content != null && license.Hash != null)
                    return (license.Content, license.Hash);
                return null;
            }

            // A 404 returns null quietly, without passing through HandleNonSuccess or being
            // logged.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return null;

            HandleNonSuccess(serverApi, response, body, nameof(GetLicenseAsync));
            return null;
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "GetLicenseAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return null;
        }
    }

    public async Task PutLicenseAsync(
        string serverApi,
        string agentToken,
        string content,
        string hash,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/license");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Put, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        // The hash is sent exactly as given in a Digest header, so a value h becomes SHA-256=h.
        // Nothing here computes it from content or checks it.
        requestMessage.AddHeader("Digest", $"SHA-256={hash}");
        // The anonymous object serializes to a single content property, producing a body of the
        // form {"content": ...}.
        SetJsonBody(requestMessage, new { content });

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Cm10ErrorHandler.LogError(nameof(PutLicenseAsync), serverApi, response, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PutLicenseAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    /// <summary>
    /// Any failed delete, a 404 included, is only logged, and the method completes normally.
    /// </summary>
    public async Task DeleteLicenseAsync(
        string serverApi,
        string agentToken,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/instance/license");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Delete, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Cm10ErrorHandler.LogError(nameof(DeleteLicenseAsync), serverApi, response, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "DeleteLicenseAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    // ── Commands ──────────────────────────────────────────────────────────────

    public async Task<List<Cm10Command>> GetCommandsAsync(
        string serverApi,
        string agentToken,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/commands");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Get, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            var body = await response.Content.ReadAsStringAsync(ct);

            if (response.IsSuccessStatusCode)
                return JsonParser<List<Cm10Command>>.Deserialize(body) ?? [];

            HandleNonSuccess(serverApi, response, body, nameof(GetCommandsAsync));
            return [];
        }
        catch (Cm10DeviceUnmanagedException) { throw; }
        catch (Cm10TokenExpiredException) { throw; }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "GetCommandsAsync failed to reach CM10 server: {ServerApi}", serverApi);
            return [];
        }
    }

    public async Task AckCommandsAsync(
        string serverApi,
        string agentToken,
        IEnumerable<string> commandIds,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        var requestUri = new Uri($"{BaseUrl(serverApi)}/commands/ack");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Post, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        // The ids are serialized here, before the send, so a lazy sequence is enumerated at this
        // point. The body has the form {"taskIds": [...]}, and an empty sequence sends an empty
        // array.
        SetJsonBody(requestMessage, new { taskIds = commandIds });

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Cm10ErrorHandler.LogError(nameof(AckCommandsAsync), serverApi, response, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "AckCommandsAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    public async Task PutCommandResultAsync(
        string serverApi,
        string agentToken,
        string commandId,
        Cm10CommandResult result,
        CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();

        // commandId goes into the path unescaped and must already be URL-safe: an id of 42 gives
        // .../commands/42/result.
        var requestUri = new Uri($"{BaseUrl(serverApi)}/commands/{commandId}/result");
        var client = _httpClientFactory.CreateClient(HttpClientName.BasicClient);
        using var requestMessage = new RestRequest(HttpMethod.Put, requestUri);
        requestMessage.AddHeader(ApiKey, agentToken);
        SetJsonBody(requestMessage, result);

        try
        {
            using var response = await client.SendAsync(requestMessage, ct);
            if (!response.IsSuccessStatusCode)
            {
                var body = await response.Content.ReadAsStringAsync(ct);
                Cm10ErrorHandler.LogError(nameof(PutCommandResultAsync), serverApi, response, body);
            }
        }
        catch (Exception ex)
        {
            Serilog.Log.Error(ex, "PutCommandResultAsync failed to reach CM10 server: {ServerApi}", serverApi);
        }
    }

    // ── Shared private helpers ────────────────────────────────────────────────

    private static readonly JsonSerializerOptions CamelCaseOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    /// <summary>
    /// Serializes with camelCase property names, so a property ConfHash is sent as confHash, with
    /// an application/json content type. Every caller invokes this outside its try, so a
    /// serialization exception reaches that caller.
    /// </summary>
    private static void SetJsonBody<T>(RestRequest requestMessage, T body) =>
        requestMessage.Content = new StringContent(JsonSerializer.Serialize(body, CamelCaseOptions) ?? string.Empty, new MediaTypeHeaderValue("application/json"));

    /// <summary>
    /// Decides how a non-success response that is not already handled reaches the caller. A 401
    /// throws whatever the body holds. A 403 throws only when the parsed error marks the device as
    /// unmanaged. Anything else, including other 403s, is logged, and the helper returns so the
    /// caller can produce its empty value.
    /// </summary>
    private static void HandleNonSuccess(string serverApi, HttpResponseMessage response, string body, string callerName)
    {
        // Checked before the body is parsed, so a 401 with an unreadable body still raises
        // Cm10TokenExpiredException.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            throw new Cm10TokenExpiredException(serverApi);

        // The body is parsed once and consulted only for the 403 check. The raw body, not the
        // parsed form, is what gets logged.
        var errorResp = Cm10ErrorHandler.ParseErrorResponse(body);
        if (response.StatusCode == HttpStatusCode.Forbidden &&
            Cm10ErrorHandler.IsDeviceUnmanaged(errorResp))
            throw new Cm10DeviceUnmanagedException(serverApi);

        Cm10ErrorHandler.LogError(callerName, serverApi, response, body);
    }
}
