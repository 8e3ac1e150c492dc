/*
 * Tests the settings routes for retention, e-mail notifications, SMTP, export and import, and the
 * licence, against the shared gateway as the fixture's administrator. SeedSmtpAsync and
 * SeedNotificationsAsync make sure a document exists before a test writes or exports it, and
 * ClearSmtpAndNotificationsAsync empties both collections so the routes can be tested on a store
 * without them. Imports send the export route's JSON, sometimes edited, as UTF-8 bytes in Base64
 * as plain string content. Licence tests start the licence service through StorageSeed before
 * calling. Written values are random or unique so a value left in the shared store by an earlier
 * run cannot pass an assertion.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>
/// Joins GatewayCollection, so it shares one GatewayFixture, and with it one in-memory app and one
/// administrator token, with the other classes in the collection; xUnit does not run tests of one
/// collection in parallel.
/// </summary>
[Collection(nameof(GatewayCollection))]
public sealed class SettingsTests(GatewayFixture fixture)
{
    /// <summary>
    /// The tests set the SMTP document (its server and enabled state) through the data layer.
    /// </summary>
    internal static async Task SeedSmtpAsync(GatewayFixture fixture, bool enabled)
    {
        var smtp = fixture.Factory.Services.GetRequiredService<ISmtpProvider>();
        // Reuses the id of the first stored SMTP document when there is one, so Upsert replaces it
        // instead of adding a second; on an empty store a new ObjectId is used.
        var id = (await smtp.GetFirst())?.Id ?? MongoDB.Bson.ObjectId.GenerateNewId().ToString();
        await smtp.Upsert(new Smtp { Id = id, Host = "127.0.0.1", Port = 2525, SenderAddress = "mdss@example.com", IsSmtpEnabled = enabled });
    }

    private async Task SeedNotificationsAsync()
    {
        // Inserts straight into the "email_config" collection only when the provider finds no
        // document, with each of the three sub-configs at its defaults; an existing document is
        // left as it is.
        if (await fixture.Factory.Services.GetRequiredService<IEmailNotificationsProvider>().GetFirst() is null)
            await new MongoDatabase().GetCollection<EmailNotificationsConfig>("email_config").InsertOneAsync(new EmailNotificationsConfig
            {
                Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString(), UserRequestNotificationsConfig = new UserRequestNotificationsConfig(),
                GeneratedReportNotificationsConfig = new GeneratedReportNotificationsConfig(), BlockedFileNotificationsConfig = new BlockedFileNotificationsConfig()
            });
    }

    [Fact]
    public async Task Retention_Is_Written_And_Read_Within_Its_Range()
    {
        var admin = await fixture.AdminClientAsync();
        // Random.Next's upper bound is exclusive, so days falls in 10 to 4999, and the read-back
        // cannot pass on a value left by an earlier run.
        var days = Random.Shared.Next(10, 5000);
        // Five audit days is refused with 400 while ten or more is accepted, so the route's lower
        // bound sits above 5 and at or below 10.
        Assert.Equal(HttpStatusCode.BadRequest, (await admin.PutAsJsonAsync("/api/settings/retention",
            new { RetentionAuditDays = 5, ReportRetention = new { IsEnabled = true, RetentionDays = 30 } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/settings/retention",
            new { RetentionAuditDays = days, ReportRetention = new { IsEnabled = true, RetentionDays = 30 } })).StatusCode);
        // The GET answers in camelCase, so the value is read as retentionAuditDays.
        Assert.Equal(days, (await (await admin.GetAsync("/api/settings/retention")).JsonAsync()).GetProperty("retentionAuditDays").GetInt32());
    }

    [Fact]
    public async Task Notifications_Are_Written_And_Read()
    {
        await SeedNotificationsAsync();
        var admin = await fixture.AdminClientAsync();
        // A random flag makes the read-back depend on this write rather than on a stored earlier
        // state.
        var enabled = Random.Shared.Next(2) == 1;
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/settings/notifications", new
        {
            GeneratedReportNotificationsConfig = new { IsEnabled = enabled }, UserRequestNotificationsConfig = new { IsEnabled = !enabled },
            BlockedFileNotificationsConfig = new { IsEnabled = enabled }
        })).StatusCode);
        var read = await (await admin.GetAsync("/api/settings/notifications")).JsonAsync();
        // Only the user-request config is checked; it gets the opposite flag of the other two, so
        // reading a different config's value would fail the assertion.
        Assert.Equal(!enabled, read.GetProperty("userRequestNotificationsConfig").GetProperty("isEnabled").GetBoolean());
    }

    [Fact]
    public async Task Notifications_Saved_Without_Report_And_Blocked_File_Configs_Read_Back_Disabled()
    {
        var admin = await fixture.AdminClientAsync();
        // The body carries only the user-request config; the read-back expects the omitted
        // blocked-file config to come back disabled.
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/settings/notifications",
            new { UserRequestNotificationsConfig = new { IsEnabled = true } })).StatusCode);
        var read = await (await admin.GetAsync("/api/settings/notifications")).JsonAsync();
        Assert.False(read.GetProperty("blockedFileNotificationsConfig").GetProperty("isEnabled").GetBoolean());
    }

    [Fact]
    public async Task Smtp_Update_Is_Validated_Then_Stored()
    {
        await SeedSmtpAsync(fixture, enabled: false);
        var admin = await fixture.AdminClientAsync();
        // A patch carrying only a username, after the SMTP document was seeded disabled, is
        // refused with 400.
        var refused = await admin.PatchAsJsonAsync("/api/settings/smtp", new { Username = "mailer" });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);

        // A unique host lets the read-back prove this save, and port 2526 differs from the seeded
        // 2525.
        var host = $"{StorageSeed.Unique("mail")}.example.com";
        var saved = await admin.PatchAsJsonAsync("/api/settings/smtp", new { Host = host, Port = 2526, IsSmtpEnabled = false });
        Assert.True(saved.IsSuccessStatusCode, await saved.Content.ReadAsStringAsync());
        Assert.Equal(host, (await (await admin.GetAsync("/api/settings/smtp")).JsonAsync()).GetProperty("host").GetString());
    }

    [Fact]
    public async Task Smtp_And_Notifications_Are_Created_On_A_Fresh_Store_By_Their_First_Save_And_By_An_Import()
    {
        await SeedSmtpAsync(fixture, enabled: false);
        await SeedNotificationsAsync();
        var admin = await fixture.AdminClientAsync();
        // The export is taken while both documents exist and kept as text for the import at the
        // end of the test.
        var export = await (await admin.GetAsync("/api/settings/export?exportSmtp=true&exportEmailNotifications=true")).Content.ReadAsStringAsync();

        // With both collections emptied, the PATCH and PUT that follow have to create the
        // documents rather than update them.
        await ClearSmtpAndNotificationsAsync();
        Assert.Equal(HttpStatusCode.OK, (await admin.PatchAsJsonAsync("/api/settings/smtp", new { Host = "mail.example.com", Port = 2525, IsSmtpEnabled = false })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.PutAsJsonAsync("/api/settings/notifications", new
        {
            GeneratedReportNotificationsConfig = new { IsEnabled = true }, UserRequestNotificationsConfig = new { IsEnabled = true },
            BlockedFileNotificationsConfig = new { IsEnabled = true }
        })).StatusCode);
        // The GET must return the host the first save created.
        Assert.Equal("mail.example.com", (await (await admin.GetAsync("/api/settings/smtp")).JsonAsync()).GetProperty("host").GetString());

        // Emptied again, so the import alone must recreate both documents for the two GETs below
        // to answer 200.
        await ClearSmtpAndNotificationsAsync();
        // The import body is the exported JSON encoded as UTF-8 and then Base64, sent as plain
        // string content.
        var import = await admin.PostAsync("/api/settings/import", new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes(export))));
        Assert.True(import.IsSuccessStatusCode, await import.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/api/settings/smtp")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/api/settings/notifications")).StatusCode);
    }

    private static async Task ClearSmtpAndNotificationsAsync()
    {
        // An empty filter matches every document, so all SMTP and notification documents in the
        // shared store are removed, not only those this test wrote.
        await new MongoDatabase().GetCollection<Smtp>("smtp").DeleteManyAsync(FilterDefinition<Smtp>.Empty);
        await new MongoDatabase().GetCollection<EmailNotificationsConfig>("email_config").DeleteManyAsync(FilterDefinition<EmailNotificationsConfig>.Empty);
    }

    [Fact]
    public async Task Exported_Settings_Import_Back()
    {
        await SeedSmtpAsync(fixture, enabled: false);
        await SeedNotificationsAsync();
        var admin = await fixture.AdminClientAsync();
        var export = await admin.GetAsync("/api/settings/export?exportSmtp=true&exportEmailNotifications=true");
        Assert.Equal(HttpStatusCode.OK, export.StatusCode);
        // The export is edited as a JsonNode; its keys are PascalCase, such as "Smtp" and "Host",
        // unlike the camelCase of the GET responses.
        var settings = JsonNode.Parse(await export.Content.ReadAsStringAsync())!;
        var host = $"{StorageSeed.Unique("imported")}.example.com";
        // Only the host changes, to a unique value the GET after the import must return.
        settings["Smtp"]!["Host"] = host;

        var body = new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.ToJsonString())));
        var import = await admin.PostAsync("/api/settings/import", body);
        Assert.True(import.IsSuccessStatusCode, await import.Content.ReadAsStringAsync());
        Assert.Equal(host, (await (await admin.GetAsync("/api/settings/smtp")).JsonAsync()).GetProperty("host").GetString());
    }

    /// <summary>The export carries the version the README's start command gives the web API (BUILD_VERSION).</summary>
    [Fact]
    public async Task Deleted_Storage_Imports_Back_As_Exported_Under_The_Readme_Version()
    {
        var admin = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("exported"));
        // Enabling new-files scanning marks the storage, so its imported copy can be told apart
        // from a storage with default scan settings.
        Assert.True((await admin.PatchAsJsonAsync($"/api/storage/{id}/scan_config", new { NewFilesScanConfig = new { IsEnabled = true } })).IsSuccessStatusCode);
        var settings = JsonNode.Parse(await admin.GetStringAsync("/api/settings/export"))!;
        // Five levels up from the test assembly's folder,
        // tests/<project>/bin/<configuration>/<framework>, is the repository root that holds
        // README.md.
        var readme = Path.Combine(Path.GetDirectoryName(typeof(SettingsTests).Assembly.Location)!, "../../../../../README.md");
        // The export's Version is replaced by the first BUILD_VERSION value in the README, taken
        // up to the next whitespace.
        settings["Version"] = Regex.Match(await System.IO.File.ReadAllTextAsync(readme), @"BUILD_VERSION=(\S+)").Groups[1].Value;
        // The storage is deleted before the import, so the GET by the same id afterwards can only
        // succeed if the import recreated it with its exported id and scan config.
        Assert.True((await admin.DeleteAsync($"/api/storage/{id}")).IsSuccessStatusCode);

        var import = await admin.PostAsync("/api/settings/import", new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes(settings.ToJsonString()))));
        Assert.True(import.IsSuccessStatusCode, await import.Content.ReadAsStringAsync());
        var storage = await (await admin.GetAsync($"/api/storage/{id}")).JsonAsync();
        Assert.True(storage.GetProperty("newFilesScanConfig").GetProperty("isEnabled").GetBoolean());
    }

    [Fact]
    public async Task Licence_Activation_Is_Refused_As_The_Licence_Service_Answers()
    {
        // Starts the licence service once for the whole run and sets its URL and port environment
        // variables before the licence routes are called.
        StorageSeed.UseLicenseService();
        var admin = await fixture.AdminClientAsync();
        // Online activation with this key is refused with 400; only the status is checked.
        var online = await admin.PostAsJsonAsync("/api/settings/admin/license/activate/online", new { Key = "AAAA-BBBB-CCCC-DDDD" });
        Assert.Equal(HttpStatusCode.BadRequest, online.StatusCode);
        // Offline activation takes Base64 text as plain string content; this text is refused with
        // 400 and the activation-failed key.
        var offline = await admin.PostAsync("/api/settings/admin/license/activate/offline",
            new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes("license: none"))));
        Assert.Equal(HttpStatusCode.BadRequest, offline.StatusCode);
        Assert.Equal("REST_API_MSG_LICENSE_ACTIVATION_FAILED", (await offline.JsonAsync()).GetProperty("responseKey").GetString());
    }

    [Fact]
    public async Task Without_A_Licence_Get_And_Deactivate_Find_None_And_Validation_Says_So()
    {
        StorageSeed.UseLicenseService();
        var admin = await fixture.AdminClientAsync();
        // With no licence activated, both reading and deactivating the licence answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync("/api/settings/admin/license")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await admin.PostAsync("/api/settings/admin/license/deactivate", null)).StatusCode);
        // The validation route is called with a client that has no bearer token, and it still
        // answers with a JSON body.
        var validation = await (await fixture.CreateClient().GetAsync("/api/settings/license/validation")).JsonAsync();
        Assert.Equal(2, validation.GetProperty("validationResult").GetInt32());
        // The Amazon S3 licence entry must report isValid false.
        Assert.False(validation.GetProperty("amazonS3License").GetProperty("isValid").GetBoolean());
    }
}
