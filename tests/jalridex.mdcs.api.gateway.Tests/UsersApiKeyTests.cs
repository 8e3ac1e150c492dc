/*
 * Tests API keys: generating, adding, listing and deleting them, and how the AWS webhook treats
 * each key type. Keys are tied to the fixture-admin user, whose id is read from the user provider.
 * A service key is written straight through IApiKeyProvider with an encrypted value, while the
 * webhook is called with the plain key in an "ApiKey" header.
 */
using System.Net;
using System.Net.Http.Json;
using jalridex.mdcs.common;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

[Collection(nameof(GatewayCollection))]
public sealed class UsersApiKeyTests(GatewayFixture fixture)
{
    [Fact]
    public async Task Api_Key_Is_Added_Listed_And_Deleted()
    {
        var admin = await fixture.AdminClientAsync();
        // Generating a key only returns a value, and the POST below adds it.
        var value = (await (await admin.GetAsync("/api/apikey/generate")).JsonAsync()).GetProperty("value").GetString();
        var userId = (await fixture.Factory.Services.GetRequiredService<IUserProvider>().GetByUserName("fixture-admin")).Id;
        Assert.Equal(HttpStatusCode.OK, (await admin.PostAsJsonAsync("/api/apikey", new { UserId = userId, Value = value })).StatusCode);
        // Adding the same value a second time is refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PostAsJsonAsync("/api/apikey", new { UserId = userId, Value = value })).StatusCode);

        var keys = (await (await admin.GetAsync("/api/apikey")).JsonAsync()).GetProperty("apiKeys").EnumerateArray().ToList();
        // Single requires exactly one listed key with this value, and that entry's id is what gets
        // deleted.
        var id = keys.Single(k => k.GetProperty("value").GetString() == value).GetProperty("id").GetString();
        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/apikey/{id}")).StatusCode);
        // A second delete of the same id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/apikey/{id}")).StatusCode);
    }

    [Fact]
    public async Task Service_Key_Opens_The_Webhook_And_A_User_Key_Does_Not()
    {
        var admin = await fixture.AdminClientAsync();
        var userKey = (await (await admin.GetAsync("/api/apikey/generate")).JsonAsync()).GetProperty("value").GetString()!;
        var userId = (await fixture.Factory.Services.GetRequiredService<IUserProvider>().GetByUserName("fixture-admin")).Id;
        await admin.PostAsJsonAsync("/api/apikey", new { UserId = userId, Value = userKey });

        // Service keys are made by the deployment, not through the API: stored the way the API stores keys.
        var serviceKey = Guid.NewGuid().ToString("N");
        var aes = fixture.Factory.Services.GetRequiredService<IManagedAesFactory>().CreateManagedAes();
        await fixture.Factory.Services.GetRequiredService<IApiKeyProvider>().Add(new ApiKey
        {
            Value = aes.EncryptUtf8ToBase64(serviceKey), CreatedAt = DateTime.UtcNow, Scope = ApiKeyScope.AwsEventBridge,
            Type = ApiKeyType.Service, Details = new ApiKeyUserDetails { UserId = userId }
        });

        // The bucket name is unique and does not exist. With the service key the webhook still
        // answers 200, so the result depends on the key alone.
        var evt = new { Bucket = StorageSeed.Unique("no-such-bucket"), Region = "us-east-1", Object = new { Key = "a.txt" } };
        // A user-scoped key is refused at the webhook with 401 even though it is stored.
        Assert.Equal(HttpStatusCode.Unauthorized, (await WebhookAsync(userKey, evt)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await WebhookAsync(serviceKey, evt)).StatusCode);
    }

    /// <summary>
    /// Sends the event as JSON from a client with no login, with the key in the "ApiKey" header.
    /// </summary>
    private Task<HttpResponseMessage> WebhookAsync(string key, object evt) =>
        fixture.CreateClient().SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/webhook/aws")
        {
            Headers = { { "ApiKey", key } }, Content = JsonContent.Create(evt)
        });
}
