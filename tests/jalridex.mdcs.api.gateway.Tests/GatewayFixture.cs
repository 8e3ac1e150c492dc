using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using jalridex.mdcs.api.gateway;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>
/// The web API as its Main starts it (Startup plus Program's additions), in memory, against the local servers
/// (.ci/servers.sh, .ci/env.sh).
/// </summary>
public sealed class GatewayFixture : IAsyncLifetime
{
    private const string AdminUserName = "fixture-admin";
    private const string AdminPassword = "Fixture-Admin-Pass-7391!";
    private readonly SemaphoreSlim _adminLock = new(1, 1);
    private string? _adminToken;

    public WebApplicationFactory<Startup> Factory { get; } = new();

    public HttpClient CreateClient() => Factory.CreateClient();

    /// <summary>
    /// A client carrying the bearer token of an administrator. The first registration in an empty store becomes
    /// Administrator (AddUserCommand); when other users were left in the shared MongoDB, the fixture's user is
    /// registered and given the Administrator role through the data layer, as an administrator's role change would.
    /// </summary>
    public async Task<HttpClient> AdminClientAsync()
    {
        await _adminLock.WaitAsync();
        try
        {
            _adminToken ??= await AuthenticateAsync() ?? await RegisterAdminAsync();
        }
        finally
        {
            _adminLock.Release();
        }
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _adminToken);
        return client;
    }

    private async Task<string> RegisterAdminAsync()
    {
        var response = await CreateClient().PostAsJsonAsync("/api/user/register", new
        {
            FullName = "Fixture Admin", UserName = AdminUserName, Password = AdminPassword, Email = "fixture-admin@example.com"
        });
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        var users = Factory.Services.GetRequiredService<IUserProvider>();
        var user = await users.GetByUserName(AdminUserName);
        if (user.Role != UserRole.Administrator)
            await users.Update(user.Id, Builders<User>.Update.Set(u => u.Role, UserRole.Administrator));
        return await AuthenticateAsync() ?? throw new InvalidOperationException("the fixture's administrator cannot sign in");
    }

    private async Task<string?> AuthenticateAsync()
    {
        var response = await CreateClient().PostAsJsonAsync("/api/user/authenticate", new { UserName = AdminUserName, Password = AdminPassword });
        if (!response.IsSuccessStatusCode) return null;
        using var body = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
        return body.RootElement.GetProperty("accessToken").GetString();
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync() => await Factory.DisposeAsync();
}

[CollectionDefinition(nameof(GatewayCollection))]
public sealed class GatewayCollection : ICollectionFixture<GatewayFixture>;
