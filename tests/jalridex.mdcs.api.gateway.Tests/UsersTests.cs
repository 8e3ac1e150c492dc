/*
 * Tests user accounts: registration and role approval, token refresh and logout, creation and
 * deletion, profile updates, and password reset. Users are made either by anonymous registration,
 * which waits for a role, or by an admin create that assigns ReadOnlyAdministrator straight away.
 * All of them share one password so helpers can sign them in. Password reset uses
 * SettingsTests.SeedSmtpAsync to switch SMTP, and reads the reset token straight from MongoDB.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

[Collection(nameof(GatewayCollection))]
public sealed class UsersTests(GatewayFixture fixture)
{
    /// <summary>
    /// The password every user in this class is created with.
    /// </summary>
    private const string Password = "Tq7-unusual-pass-phrase";

    [Fact]
    public async Task Registered_User_Waits_For_A_Role_Then_Its_Token_Opens_Protected_Routes()
    {
        var admin = await fixture.AdminClientAsync();
        var name = StorageSeed.Unique("reg");
        var anonymous = fixture.CreateClient();
        Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsJsonAsync("/api/user/register",
            new { FullName = "Reg User", UserName = name, Password, Email = $"{name}@example.com" })).StatusCode);
        // Sign-in answers 403 until an admin assigns a role.
        Assert.Equal(HttpStatusCode.Forbidden, (await AuthenticateAsync(name, Password)).StatusCode);

        var requests = await (await admin.GetAsync("/api/user/requests")).JsonAsync();
        // The entry count equals totalCount, so every pending request fits on one page.
        Assert.Equal(requests.GetProperty("entries").GetArrayLength(), requests.GetProperty("totalCount").GetInt64());
        var id = requests.GetProperty("entries").EnumerateArray().Single(e => e.GetProperty("userName").GetString() == name).GetProperty("id").GetString();
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/user/role", new { UserId = id, Role = "ReadOnlyAdministrator" })).StatusCode);

        var client = await ClientAsync(name, Password);
        // The validation route answers 401 without a bearer token and 200 with one.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsJsonAsync("/api/user/validation", new { UserName = name, Password })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/user/validation", new { UserName = name, Password })).StatusCode);
        // A ReadOnlyAdministrator may not see the pending requests.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/api/user/requests")).StatusCode);
        // A wrong password answers 400 rather than 401.
        Assert.Equal(HttpStatusCode.BadRequest, (await AuthenticateAsync(name, "Wrong-pass-phrase-123")).StatusCode);
    }

    [Fact]
    public async Task Refresh_Gives_A_New_Token_And_Logout_Expires_It()
    {
        var name = await CreateUserAsync();
        var tokens = await (await AuthenticateAsync(name, Password)).JsonAsync();
        // Refresh needs both the access token and the refresh token from sign-in.
        var refreshed = await fixture.CreateClient().PostAsJsonAsync("/api/user/refreshToken",
            new { AccessToken = tokens.GetProperty("accessToken").GetString(), RefreshToken = tokens.GetProperty("refreshToken").GetString() });
        Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
        var fresh = await refreshed.JsonAsync();

        var client = fixture.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", fresh.GetProperty("accessToken").GetString());
        // Logging out with the refreshed token makes it answer 401 afterwards, and refreshing from
        // it reports the expired key.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/api/user/logout", null)).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/api/user/validation", new { UserName = name, Password })).StatusCode);
        var again = await fixture.CreateClient().PostAsJsonAsync("/api/user/refreshToken",
            new { AccessToken = fresh.GetProperty("accessToken").GetString(), RefreshToken = fresh.GetProperty("refreshToken").GetString() });
        Assert.Equal("REST_API_MSG_REFRESH_TOKEN_EXPIRED", (await again.JsonAsync()).GetProperty("responseKey").GetString());
    }

    [Fact]
    public async Task Created_User_Is_Listed_Active_And_Delete_Removes_It_But_Not_The_Caller()
    {
        var admin = await fixture.AdminClientAsync();
        var name = await CreateUserAsync();
        var id = await ActiveUserIdAsync(admin, name);
        Assert.NotNull(id);

        Assert.Equal(HttpStatusCode.OK, (await admin.DeleteAsync($"/api/user/{id}")).StatusCode);
        // After the delete, the user no longer shows in the active list.
        Assert.Null(await ActiveUserIdAsync(admin, name));
        Assert.Equal(HttpStatusCode.NotFound, (await admin.DeleteAsync($"/api/user/{id}")).StatusCode);
        var self = await ActiveUserIdAsync(admin, "fixture-admin");
        // The admin cannot delete its own account and gets 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.DeleteAsync($"/api/user/{self}")).StatusCode);
    }

    [Fact]
    public async Task User_Updates_Own_Name_But_Not_Password_Without_The_Current_One()
    {
        var name = await CreateUserAsync();
        var client = await ClientAsync(name, Password);
        // The probe is bound before the PUT so the resulting message is not missed, and await
        // using removes the binding afterwards.
        await using var mail = await BusProbe.BindAsync("gateway_notification", "update_user"); // what 018 mails from
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/user", new { FullName = "Renamed User" })).StatusCode);
        Assert.Contains("Full Name", await mail.ReceiveAsync(name));
        // Changing the password with a wrong current one is refused.
        var refused = await client.PutAsJsonAsync("/api/user", new { CurrentPassword = "Not-the-pass-phrase-1", NewPassword = "Another-long-phrase-7" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

        var admin = await fixture.AdminClientAsync();
        // The active list filters by the "searchTerm" header.
        var active = await (await admin.SendAsync(new HttpRequestMessage(HttpMethod.Get, "/api/user/active/0/10") { Headers = { { "searchTerm", name } } })).JsonAsync();
        Assert.Equal("Renamed User", active.GetProperty("entries")[0].GetProperty("fullName").GetString());
        // Signing in with the original password still works, showing the refused change left it as
        // it was.
        Assert.Equal(HttpStatusCode.OK, (await AuthenticateAsync(name, Password)).StatusCode);
    }

    [Fact]
    public async Task Password_Reset_Needs_Smtp_Then_Its_Token_Sets_A_New_Password()
    {
        var name = await CreateUserAsync();
        var anonymous = fixture.CreateClient();
        // finally switches SMTP back off even if an assertion fails, so other tests see it
        // disabled.
        try
        {
            await SettingsTests.SeedSmtpAsync(fixture, enabled: false);
            var refused = await anonymous.PostAsJsonAsync("/api/user/password/reset", new { UserInput = name });
            Assert.Equal("REST_API_MSG_FAILED_SMTP_NOT_ENABLED", (await refused.JsonAsync()).GetProperty("responseKey").GetString());

            await SettingsTests.SeedSmtpAsync(fixture, enabled: true);
            // With SMTP enabled, the reset request succeeds and stores a token for the user.
            Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsJsonAsync("/api/user/password/reset", new { UserInput = name })).StatusCode);
        }
        finally
        {
            await SettingsTests.SeedSmtpAsync(fixture, enabled: false);
        }

        var user = await fixture.Factory.Services.GetRequiredService<IUserProvider>().GetByUserName(name);
        // SingleAsync needs exactly one reset token for the user, so only one reset may be
        // requested per user here.
        var token = (await new MongoDatabase().GetCollection<ResetToken>("reset_tokens")
            .Find(t => t.UserId == user.Id).SingleAsync()).SecureToken;
        Assert.Equal(HttpStatusCode.BadRequest, (await anonymous.PostAsJsonAsync("/api/user/password/reset/validate", new { SecureToken = "not-a-token" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsJsonAsync("/api/user/password/reset/validate", new { SecureToken = token })).StatusCode);
        // The stored token sets a new password, and signing in with it then succeeds.
        Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsJsonAsync("/api/user/password", new { SecureToken = token, NewPassword = "Reset-pass-phrase-42" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await AuthenticateAsync(name, "Reset-pass-phrase-42")).StatusCode);
        // Reusing the token after it has set a password is refused.
        var spent = await anonymous.PostAsJsonAsync("/api/user/password", new { SecureToken = token, NewPassword = "Reset-pass-phrase-43" });
        Assert.Equal(HttpStatusCode.BadRequest, spent.StatusCode);
    }

    /// <summary>
    /// Each call uses a new client with no login.
    /// </summary>
    private Task<HttpResponseMessage> AuthenticateAsync(string name, string password) =>
        fixture.CreateClient().PostAsJsonAsync("/api/user/authenticate", new { UserName = name, Password = password });

    /// <summary>
    /// Signs in, asserts 200, and returns a client that sends the access token as a bearer header.
    /// </summary>
    private async Task<HttpClient> ClientAsync(string name, string password)
    {
        var response = await AuthenticateAsync(name, password);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var client = fixture.CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (await response.JsonAsync()).GetProperty("accessToken").GetString());
        return client;
    }

    /// <summary>
    /// Users made by an admin get a role when created, so unlike registered users they can sign in
    /// at once.
    /// </summary>
    private async Task<string> CreateUserAsync()
    {
        var name = StorageSeed.Unique("usr");
        var created = await (await fixture.AdminClientAsync()).PostAsJsonAsync("/api/user/create",
            new { FullName = "Created User", UserName = name, Password, Email = $"{name}@example.com", Role = "ReadOnlyAdministrator" });
        Assert.True(created.IsSuccessStatusCode, await created.Content.ReadAsStringAsync());
        return name;
    }

    /// <summary>
    /// The search may match other names, so entries are filtered by exact user name.
    /// SingleOrDefault gives null when none match and throws when more than one does.
    /// </summary>
    private static async Task<string?> ActiveUserIdAsync(HttpClient admin, string name)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, "/api/user/active/0/10") { Headers = { { "searchTerm", name } } };
        var active = await (await admin.SendAsync(request)).JsonAsync();
        return active.GetProperty("entries").EnumerateArray()
            .Where(e => e.GetProperty("userName").GetString() == name).Select(e => e.GetProperty("id").GetString()).SingleOrDefault();
    }
}
