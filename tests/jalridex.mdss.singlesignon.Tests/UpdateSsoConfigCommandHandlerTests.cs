using System.Runtime.CompilerServices;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdss.singlesignon.Tests;

internal static class PassPhrase
{
    [ModuleInitializer]
    internal static void Ensure()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "singlesignon-tests");
    }
}

/// <summary>
/// A local identity provider that publishes a discovery document under /good only.
/// </summary>
public sealed class UpdateSsoConfigCommandHandlerTests : IAsyncLifetime
{
    private readonly SsoConfigs _configs = new();
    private WebApplication _idp = null!;
    private string _baseUrl = null!;

    public async Task InitializeAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls("http://127.0.0.1:0");
        _idp = builder.Build();
        _idp.MapGet("/good/.well-known/openid-configuration",
            () => Results.Json(new Dictionary<string, string> { ["authorization_endpoint"] = "http://127.0.0.1/authorize" }));
        await _idp.StartAsync();
        _baseUrl = _idp.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
    }

    public async Task DisposeAsync() => await _idp.DisposeAsync();

    [Fact]
    public async Task ValidOidcConfig_IsStoredWithTheSecretEncrypted()
    {
        var response = await UpdateAsync(_baseUrl + "/good/");

        Assert.Equal(Response.ResultType.Success, response.Result);
        Assert.Equal(_baseUrl + "/good", _configs.Stored!.Authority);
        Assert.NotEqual("client-secret", _configs.Stored.ClientSecret);
        Assert.Equal("client-secret", new ManagedAesFactory().CreateManagedAes().DecryptUtf8FromBase64(_configs.Stored.ClientSecret));
    }

    [Fact]
    public async Task AuthorityWithoutDiscoveryDocument_IsRejectedAndNothingStored()
    {
        var response = await UpdateAsync(_baseUrl + "/missing");

        Assert.Equal(Response.ResultType.Error, response.Result);
        Assert.Equal("REST_API_MSG_UPDATE_SSO_CONFIG_FAILED_INVALID_AUTHORITY_URL", response.ResponseKey);
        Assert.Null(_configs.Stored);
    }

    private Task<UpdateSsoConfigCommandResponse> UpdateAsync(string authority)
    {
        var retriever = new OpenIdConnectEndpointRetriever(new RestClientFactory(new HttpClientHandlerFactory()));
        var handler = new UpdateSsoConfigCommandHandler(_configs, new ManagedAesFactory(), new SsoConfigValidator(retriever));
        return handler.Handle(new UpdateSsoConfigCommandRequest
        {
            IsEnabled = true,
            ClientId = "client",
            ClientSecret = "client-secret",
            Authority = authority,
            BaseUrl = "https://mdss.example.com",
            SsoType = (int)SingleSignOnType.OpenIdConnect,
            SsoProvider = (int)SingleSignOnProvider.Okta
        }, CancellationToken.None);
    }

    private sealed class SsoConfigs : ISsoConfigProvider
    {
        public SsoConfig? Stored { get; private set; }
        public Task<SsoConfig> GetFirst(CancellationToken cancellationToken = default) => Task.FromResult(Stored!);
        public Task<bool> Upsert(SsoConfig ssoConfig, CancellationToken cancellationToken = default) { Stored = ssoConfig; return Task.FromResult(true); }
    }
}
