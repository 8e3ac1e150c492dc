/*
 * Tests single sign-on configuration: saving it with PATCH /api/sso, reading it back, and how
 * login responds. An enabled configuration has its authority checked before it is saved; a
 * disabled one is stored without that check. Login tests use a client with automatic redirects
 * turned off, so the redirect status and its Location header can be inspected.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>The identity provider is the Graph stand-in's OpenID Connect side (discovery, key set, authorize endpoint).</summary>
[Collection(nameof(GatewayCollection))]
public sealed class SsoTests(GatewayFixture fixture)
{
    private static readonly string Authority =
        $"{Environment.GetEnvironmentVariable("GRAPH_AUTHORITY_HOST") ?? "https://127.0.0.1:8010/"}local-tenant/v2.0";

    /// <summary>
    /// Builds an enabled configuration for the given authority and client id. SsoType and
    /// SsoProvider are both sent as 0.
    /// </summary>
    private static object Config(string authority, string clientId) => new
    {
        ClientId = clientId, ClientSecret = "sso-secret", Authority = authority, BaseUrl = "http://127.0.0.1:5006",
        IsEnabled = true, SsoType = 0, SsoProvider = 0
    };

    [Fact]
    public async Task Saved_Config_Is_Read_Back_And_Login_Redirects_To_The_Provider()
    {
        var admin = await fixture.AdminClientAsync();
        // A unique client id lets the read-back and the redirect query identify this save.
        var clientId = StorageSeed.Unique("client");
        var saved = await admin.PatchAsJsonAsync("/api/sso", Config(Authority, clientId));
        Assert.True(saved.IsSuccessStatusCode, await saved.Content.ReadAsStringAsync());
        Assert.Equal(clientId, (await (await admin.GetAsync("/api/sso/config")).JsonAsync()).GetProperty("clientId").GetString());
        // The enabled check is read by a client with no login.
        Assert.True((await (await fixture.CreateClient().GetAsync("/api/sso/config/isenabled")).JsonAsync()).GetProperty("isEnabled").GetBoolean());

        var browser = fixture.Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var login = await browser.GetAsync("/api/sso/login?returnUrl=/dashboard");
        Assert.Equal(HttpStatusCode.Redirect, login.StatusCode);
        Assert.StartsWith(Authority.Replace("/v2.0", "/oauth2/v2.0/authorize"), login.Headers.Location!.ToString());
        Assert.Contains($"client_id={clientId}", login.Headers.Location.Query);
    }

    [Fact]
    public async Task Disabled_Config_Is_Saved_Unvalidated_And_Login_Answers_As_Without_One()
    {
        var admin = await fixture.AdminClientAsync();
        // Port 9 is not reachable, but with IsEnabled false the save still succeeds, so disabled
        // configurations skip the authority check.
        var saved = await admin.PatchAsJsonAsync("/api/sso", new
        {
            ClientId = "disabled", ClientSecret = "sso-secret", Authority = "http://127.0.0.1:9/nowhere", BaseUrl = "http://127.0.0.1:5006",
            IsEnabled = false, SsoType = 0, SsoProvider = 0
        });
        Assert.True(saved.IsSuccessStatusCode, await saved.Content.ReadAsStringAsync());
        var browser = fixture.Factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        // Login with a disabled configuration answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await browser.GetAsync("/api/sso/login")).StatusCode);
    }

    [Fact]
    public async Task Enabled_Config_With_An_Unreachable_Authority_Is_Refused()
    {
        var admin = await fixture.AdminClientAsync();
        // The same unreachable authority with IsEnabled true is refused and reports the
        // invalid-authority key.
        var refused = await admin.PatchAsJsonAsync("/api/sso", Config("https://127.0.0.1:9/nowhere", "unreachable"));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("REST_API_MSG_UPDATE_SSO_CONFIG_FAILED_INVALID_AUTHORITY_URL", (await refused.JsonAsync()).GetProperty("responseKey").GetString());
    }
}
