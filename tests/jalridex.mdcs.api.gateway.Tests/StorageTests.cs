using System.Net;
using System.Net.Http.Json;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.logging.client;
using jalridex.mdcs.models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

[Collection(nameof(GatewayCollection))]
public sealed class StorageTests(GatewayFixture fixture)
{
    [Fact]
    public async Task AmazonS3_Add_Tests_The_Bucket_Then_Asks_The_Licence()
    {
        // The bucket must exist and the licence service must be running, so the route can reach
        // both the bucket test and the licence check.
        await StorageSeed.EnsureBucketAsync();
        StorageSeed.UseLicenseService();
        var client = await fixture.AdminClientAsync();
        var missing = StorageSeed.S3(StorageSeed.Unique("s3"));
        // A bucket that is never created makes the storage test fail with the no-such-bucket key
        // before the licence is asked.
        missing.BucketName = "t2-no-such-bucket";
        var noBucket = await client.PostAsJsonAsync("/api/storage/amazons3", missing);
        Assert.Equal("REST_API_MSG_TEST_STORAGE_FAILED_NO_SUCH_BUCKET", (await noBucket.JsonAsync()).GetProperty("responseKey").GetString());

        // Serialises the parameters to a JsonObject so a property can be removed; default options
        // keep the C# property names, so nameof gives the matching key.
        var bucketRoot = System.Text.Json.JsonSerializer.SerializeToNode(StorageSeed.S3(StorageSeed.Unique("s3")))!.AsObject();
        bucketRoot.Remove(nameof(AwsStorageParameters.FolderLocation)); // optional: the bucket's root
        // With the real bucket and no folder, the bucket test passes and the licence then refuses
        // the add with 400 and the user-limit key.
        var refused = await client.PostAsJsonAsync("/api/storage/amazons3", bucketRoot);
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Equal("REST_API_MSG_ADD_STORAGE_FAILED_USER_LIMIT_EXCEEDED", (await refused.JsonAsync()).GetProperty("responseKey").GetString());
    }

    [Fact]
    public async Task Storage_Is_Listed_Read_Amended_And_Deleted()
    {
        var client = await fixture.AdminClientAsync();
        var name = StorageSeed.Unique("s3");
        // A unique name lets the substring checks on the list and read responses find this storage
        // and no other.
        var id = await StorageSeed.AddS3Async(fixture, name);

        Assert.Contains(name, await client.GetStringAsync("/api/storage/all"));
        Assert.Contains(name, await client.GetStringAsync($"/api/storage/{id}"));

        var amended = StorageSeed.S3(name + "-x");
        // The amendment is a PATCH by id to the amazons3 route with the name extended by "-x"; the
        // read-back must show the new name.
        var amend = await client.PatchAsJsonAsync($"/api/storage/amazons3/{id}", amended);
        Assert.True(amend.IsSuccessStatusCode, await amend.Content.ReadAsStringAsync());
        Assert.Contains(name + "-x", await client.GetStringAsync($"/api/storage/{id}"));

        // After a successful delete, reading the same id answers 404.
        var delete = await client.DeleteAsync($"/api/storage/{id}");
        Assert.True(delete.IsSuccessStatusCode, await delete.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/storage/{id}")).StatusCode);
    }

    [Fact]
    public async Task S3_Storage_Has_No_Users_Or_Locations_To_List()
    {
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));

        // An S3 storage cannot enumerate users or locations, so each route answers with its
        // not-available key; the status code is not asserted.
        var users = await client.GetAsync($"/api/storage/{id}/users?filter=a");
        Assert.Equal("REST_API_MSG_ENUMERATE_STORAGE_USERS_FAILED_USER_RETRIEVING_NOT_AVAILABLE", (await users.JsonAsync()).GetProperty("responseKey").GetString());
        var locations = await client.GetAsync($"/api/storage/{id}/locations?filter=docs");
        Assert.Equal("REST_API_MSG_ENUMERATE_STORAGE_LOCATIONS_FAILED_LOCATION_RETRIEVING_NOT_AVAILABLE", (await locations.JsonAsync()).GetProperty("responseKey").GetString());
    }

    [Fact]
    public async Task Box_Storage_Users_Come_From_Box()
    {
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddBoxAsync(fixture, StorageSeed.Unique("box"), "Ann Example", "ann@example.com");

        // The filter "Ann" must return the user with its login, while "Bob" must leave the login
        // out of the answer.
        var users = await client.GetAsync($"/api/storage/{id}/users?filter=Ann");
        Assert.True(users.IsSuccessStatusCode, await users.Content.ReadAsStringAsync());
        Assert.Contains("ann@example.com", await users.Content.ReadAsStringAsync());
        Assert.DoesNotContain("ann@example.com", await client.GetStringAsync($"/api/storage/{id}/users?filter=Bob"));
    }

    [Fact]
    public async Task Scan_Config_Is_Updated()
    {
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));

        // Only the new-files config is sent, enabled; the read-back looks for the substring
        // "isEnabled":true anywhere in the storage JSON.
        var update = await client.PatchAsJsonAsync($"/api/storage/{id}/scan_config",
            new { NewFilesScanConfig = new { IsEnabled = true } });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());
        Assert.Contains("\"isEnabled\":true", await client.GetStringAsync($"/api/storage/{id}"));
    }

    [Fact]
    public async Task Scan_Schedules_Are_Added_Listed_Updated_And_Deleted()
    {
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));

        // A PUT adds a schedule named "nightly" that recurs daily, every one day.
        var add = await client.PutAsJsonAsync($"/api/storage/{id}/scan_schedule",
            new { Name = "nightly", RecurrencePattern = new { Type = "Daily", DailyRecurrence = new { EveryNumberOfDays = 1 } } });
        Assert.True(add.IsSuccessStatusCode, await add.Content.ReadAsStringAsync());
        // The list route takes the storage id, the sort order and two paging values in its path.
        var list = await client.GetAsync($"/api/storage/scan_schedules/{id}/Ascending/0/10");
        var listBody = await list.Content.ReadAsStringAsync();
        Assert.True(list.IsSuccessStatusCode, listBody);
        Assert.Contains("nightly", listBody);
        // The count route's body is checked only for the substring "1".
        Assert.Contains("1", await client.GetStringAsync($"/api/storage/scan_schedules/count/{id}"));

        // The new storage holds only this schedule, so the first entry's id is the one just added.
        var scheduleId = (await list.JsonAsync()).GetProperty("entries")[0].GetProperty("id").GetString();
        // The update names the schedule by id under the same storage and switches it to a weekly
        // pattern with the new name "weekly".
        var update = await client.PutAsJsonAsync($"/api/storage/scan_schedule/update/{id}",
            new { Id = scheduleId, Name = "weekly", RecurrencePattern = new { Type = "Weekly", WeeklyRecurrence = new { DayOfWeek = 1 } } });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());
        Assert.Contains("weekly", await client.GetStringAsync($"/api/storage/scan_schedules/{id}/Ascending/0/10"));

        // DeleteAsync takes no content, so the request is built by hand to carry the array of
        // schedule ids; afterwards "weekly" must be gone from the list.
        var delete = await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/storage/scan_schedule/{id}")
            { Content = JsonContent.Create(new[] { scheduleId }) });
        Assert.True(delete.IsSuccessStatusCode, await delete.Content.ReadAsStringAsync());
        Assert.DoesNotContain("weekly", await client.GetStringAsync($"/api/storage/scan_schedules/{id}/Ascending/0/10"));
    }

    [Fact]
    public async Task Scan_Schedule_Named_Under_Another_Storage_Stays_With_The_Scheduler()
    {
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));
        var other = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));
        await client.PutAsJsonAsync($"/api/storage/{id}/scan_schedule",
            new { Name = "nightly", RecurrencePattern = new { Type = "Daily", DailyRecurrence = new { EveryNumberOfDays = 1 } } });
        var scheduleId = (await (await client.GetAsync($"/api/storage/scan_schedules/{id}/Ascending/0/10")).JsonAsync())
            .GetProperty("entries")[0].GetProperty("id").GetString()!;
        var unknownId = MongoDB.Bson.ObjectId.GenerateNewId().ToString();
        // The probe is bound before any delete is sent, so removal messages published to
        // gateway_dispatcher under delete_scan_schedule can reach it.
        await using var scheduler = await BusProbe.BindAsync("gateway_dispatcher", "delete_scan_schedule");

        // The first delete goes through the other storage with the real schedule id and an unknown
        // id; the second goes through the schedule's own storage.
        await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/storage/scan_schedule/{other}")
            { Content = JsonContent.Create(new[] { scheduleId, unknownId }) });
        await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/storage/scan_schedule/{id}")
            { Content = JsonContent.Create(new[] { scheduleId }) });

        // The first removal the scheduler is told of is the one through the schedule's own storage.
        var removal = await scheduler.ReceiveAsync(scheduleId);
        Assert.NotNull(removal);
        // The message received must not name the unknown id, so the delete sent through the other
        // storage reached the scheduler with neither id.
        Assert.DoesNotContain(unknownId, removal);
    }

    [Fact]
    public async Task File_Tagging_Audit_Of_A_Changed_Tag_Is_Written_Before_It_Returns()
    {
        // Disabling the first default tag makes exactly one tag differ between the initial and
        // modified configs.
        var modified = FileTaggingConfig.CreateDefault();
        modified.FileTags.First().IsEnabled = false;
        // The log delays before counting, so the count is still 0 if LogFileTagging returns
        // without waiting for the write.
        var log = new SlowFileTaggingLog();
        // The auditor gets the app's storage provider and an empty User, and is called with a
        // successful update result holding both configs.
        await new FileTaggingAuditor(log, fixture.Factory.Services.GetRequiredService<IStorageProvider>(), new User()).LogFileTagging(new UpdateScanConfigDto
        {
            UpdateScanConfigResult = UpdateScanConfigDto.UpdateScanConfigResultType.Success,
            InitialPostActionsScanConfig = new PostActionsScanConfig { FileTaggingConfig = FileTaggingConfig.CreateDefault() },
            ModifiedPostActionsScanConfig = new PostActionsScanConfig { FileTaggingConfig = modified }
        });
        // Exactly one tag update must be logged, for the one changed tag.
        Assert.Equal(1, log.TagUpdates);
    }

    /// <summary>
    /// Only LogSuccessfulTagUpdate does any work; the enable/disable and failed-update logs
    /// complete at once.
    /// </summary>
    private sealed class SlowFileTaggingLog : IFileTaggingLogService
    {
        /// <summary>
        /// A public field, so Interlocked.Increment can take it by ref.
        /// </summary>
        public int TagUpdates;
        public Task LogSuccessfulEnableDisable(FileTaggingConfig c, User u, Storage s, FileTaggingLog.FileTaggingAction a, CancellationToken t) => Task.CompletedTask;
        public Task LogFailedUpdate(FileTaggingConfig c, User u, Storage s, FileTaggingLog.UpdateScanConfigLogResult r, CancellationToken t) => Task.CompletedTask;
        public async Task LogSuccessfulTagUpdate(FileTaggingConfig c, User u, Storage s, FileTaggingLog.FileTaggingAction a, FileTagType f, CancellationToken t)
        {
            // The 200 ms delay observes the caller's token, so a cancelled log call ends without
            // counting.
            await Task.Delay(200, t);
            Interlocked.Increment(ref TagUpdates);
        }
    }
}
