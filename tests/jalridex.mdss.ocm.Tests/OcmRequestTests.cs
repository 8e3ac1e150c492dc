/*
 * Drives the Cm8 and Cm10 API clients against RecordingServer, an in-memory message handler that
 * also acts as the client factory, and asserts the method, URL, headers and JSON each call sends,
 * as well as how replies are read. Each test class instance gets a new RecordingServer from the
 * field initializer, so Requests holds only that test's calls and Single() fails if a client sent
 * more than one. Reply defaults to an empty 200 and is replaced per test to feed headers, bodies
 * or error statuses back to the client.
 */
using System.Net;
using System.Text.Json;
using Xunit;

namespace jalridex.mdss.ocm.Tests;

/// <summary>
/// Records each request the clients send (method, URL, headers, body) and answers with a set reply.
/// </summary>
internal sealed class RecordingServer : HttpMessageHandler, IHttpClientFactory
{
    public List<(HttpRequestMessage Request, string Body)> Requests { get; } = [];
    public Func<HttpResponseMessage> Reply { get; set; } = () => new HttpResponseMessage(HttpStatusCode.OK);

    /// <summary>
    /// disposeHandler: false keeps the shared recorder usable after a client is disposed, so the
    /// asserts can still read it.
    /// </summary>
    public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is captured as text while the request is being sent; a request without content
        // is recorded as an empty string.
        Requests.Add((request, request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken)));
        return Reply();
    }

    /// <summary>
    /// Throws unless exactly one request was recorded and it carries the header; repeated values
    /// are joined with commas.
    /// </summary>
    public string Header(string name) => string.Join(",", Requests.Single().Request.Headers.GetValues(name));
}

public class OcmRequestTests
{
    private const string Server = "https://cm.example.test";
    private readonly RecordingServer _server = new();

    [Fact]
    public async Task Cm8_reg_code_conversion_sends_the_code_and_reads_key_and_version_headers()
    {
        _server.Reply = () =>
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Headers.Add("new-api-key", "key-1");
            response.Headers.Add("version", "8.1");
            return response;
        };

        var result = await new Cm8ApiClient(_server).ConvertRegCodeAsync(Server, "REG-42", "dep-7", default);

        var (request, _) = _server.Requests.Single();
        Assert.Equal(HttpMethod.Get, request.Method);
        // The deployment id is placed in the path, while the reg code travels as a header rather
        // than in the URL.
        Assert.Equal($"{Server}/console/MDSS/dep-7/regCode", request.RequestUri!.ToString());
        Assert.Equal("REG-42", _server.Header("reg-code"));
        // Both the new key and the version are read from reply headers, not from a body.
        Assert.Equal(("key-1", "8.1"), (result!.ApiKey, result.Version));
    }

    [Fact]
    public async Task Cm8_reg_code_conversion_without_a_new_key_fails()
    {
        // The default reply has no new-api-key header, so conversion yields null instead of a
        // result.
        Assert.Null(await new Cm8ApiClient(_server).ConvertRegCodeAsync(Server, "REG-42", "dep-7", default));
    }

    [Fact]
    public async Task Cm8_status_is_posted_under_extra_in_camel_case()
    {
        await new Cm8ApiClient(_server).PostStatusAsync(Server, "key-1", "dep-7", false, ["1/config"], default);

        var (request, body) = _server.Requests.Single();
        Assert.Equal(HttpMethod.Post, request.Method);
        Assert.Equal($"{Server}/console/dep-7/v1/status", request.RequestUri!.ToString());
        Assert.Equal("key-1", _server.Header("api-key"));
        // Property names are camel case and nested under extra, and false for allConfigsPushed
        // comes with the pending status text.
        Assert.Equal("""{"extra":{"allConfigsPushed":false,"configPaths":["1/config"],"status":"Configurations pending"}}""", body);
    }

    [Fact]
    public async Task Cm8_config_put_carries_key_version_and_product_headers_and_a_camel_case_body()
    {
        await new Cm8ApiClient(_server).PutConfigAsync(Server, "key-1", "dep-7", 3, new OcmConfigs(), default);

        var (request, body) = _server.Requests.Single();
        Assert.Equal(HttpMethod.Put, request.Method);
        // The version number 3 becomes the path segment before config.
        Assert.Equal($"{Server}/console/dep-7/3/config", request.RequestUri!.ToString());
        Assert.Equal("MDSS", _server.Header("product-type"));
        Assert.False(string.IsNullOrEmpty(_server.Header("version")));
        // Null properties are written out rather than skipped, as the scanPools null shows.
        Assert.Contains("\"scanPools\":null", body);
    }

    [Fact]
    public async Task Cm10_enroll_posts_the_request_as_camel_case_json()
    {
        await new Cm10ApiClient(_server).EnrollAsync(Server,
            new Cm10EnrollRequest { DeploymentId = "dep-7", RegCode = "REG-42", Version = "3.0", Hostname = "host" }, default);

        var (request, body) = _server.Requests.Single();
        Assert.Equal($"{Server}/fscan/api/v2/instance/enroll", request.RequestUri!.ToString());
        Assert.Equal("application/json", request.Content!.Headers.ContentType!.MediaType);
        var json = JsonDocument.Parse(body).RootElement;
        Assert.Equal("REG-42", json.GetProperty("regCode").GetString());
        // actionBy comes out as admin although the test never set it.
        Assert.Equal("admin", json.GetProperty("actionBy").GetString());
    }

    [Fact]
    public async Task Cm10_heartbeat_sends_token_and_hashes_as_headers()
    {
        await new Cm10ApiClient(_server).SendHeartbeatAsync(Server, "agent-1", "c1", "v1", default);

        Assert.Equal($"{Server}/fscan/api/v2/instance/heartbeat", _server.Requests.Single().Request.RequestUri!.ToString());
        // The token goes in api-key and the two hashes in conf-hash and vconf-hash, with no body
        // needed.
        Assert.Equal(("agent-1", "c1", "v1"), (_server.Header("api-key"), _server.Header("conf-hash"), _server.Header("vconf-hash")));
    }

    [Fact]
    public async Task Cm10_vconf_answer_reads_the_snake_case_slot_hashes()
    {
        // The reply is snake case, unlike the camel-case requests, so hashes_dif has to be mapped
        // onto HashesDif.
        _server.Reply = () => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StringContent("""{"hash":"h","hashes_dif":[{"slot":"1_scan_settings","hash":"x"}]}""")
        };

        var vconf = await new Cm10ApiClient(_server).GetVConfAsync(Server, "agent-1", "c1", default);

        Assert.Equal("1_scan_settings", vconf!.HashesDif!.Single().Slot);
    }

    [Fact]
    public async Task Cm10_unauthorized_answer_means_the_token_expired()
    {
        // A 401 on the token refresh call becomes Cm10TokenExpiredException.
        _server.Reply = () => new HttpResponseMessage(HttpStatusCode.Unauthorized);

        await Assert.ThrowsAsync<Cm10TokenExpiredException>(() => new Cm10ApiClient(_server).RefreshTokenAsync(Server, "agent-1", default));
    }

    [Fact]
    public async Task Cm10_forbidden_with_the_unmanaged_code_means_the_device_was_released()
    {
        // A 403 whose body carries this error code becomes Cm10DeviceUnmanagedException rather
        // than a generic failure.
        _server.Reply = () => new HttpResponseMessage(HttpStatusCode.Forbidden) { Content = new StringContent("""{"error":403002}""") };

        await Assert.ThrowsAsync<Cm10DeviceUnmanagedException>(() => new Cm10ApiClient(_server).GetVConfAsync(Server, "agent-1", "c1", default));
    }
}
