/*
 * Exercises the gateway's scan, file-processing and Deep CDR routes against the in-memory web API
 * shared through GatewayCollection, each test using the fixture's administrator client. Scan
 * records go into the store through the registered IScanProvider, tied to an S3 storage made by
 * StorageSeed.AddS3Async, and are then read, counted, stopped and deleted over HTTP. Start and
 * file-processing requests are checked for the licence refusal key. One test calls the real-time
 * converter directly, without HTTP. Each test makes its own storage, so per-storage counts and
 * listings see only that test's scans.
 */
using System.Net;
using System.Net.Http.Json;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>
/// No scan can start here (the licence refuses), so the read, stop and delete routes run over scan records
/// written through the program's own scan provider, as the discovery and scanning services would.
/// </summary>
[Collection(nameof(GatewayCollection))]
public sealed class ScanTests(GatewayFixture fixture)
{
    /// <summary>
    /// Builds a Scan with a fresh ObjectId, discovery already completed, started five minutes ago,
    /// and sets StopTime to now only when the state is Completed; any other state leaves StopTime
    /// at default(DateTime). The id is returned so the routes can address the record.
    /// </summary>
    private async Task<string> AddScanAsync(string storageId, ScanningState state, ScanType type = ScanType.Instant)
    {
        var scan = new Scan
        {
            Id = ObjectId.GenerateNewId().ToString(), Name = StorageSeed.Unique("scan"), StorageId = storageId, ScanType = type,
            DiscoveryState = DiscoveryState.Completed, ScanningState = state, StartTime = DateTime.UtcNow.AddMinutes(-5),
            StopTime = state == ScanningState.Completed ? DateTime.UtcNow : default
        };
        // The provider comes from the factory's root service provider, the same container the
        // routes resolve from, so the record lands in the store they read; a false result from Add
        // fails the test here.
        Assert.True(await fixture.Factory.Services.GetRequiredService<IScanProvider>().Add(scan));
        return scan.Id;
    }

    [Fact]
    public async Task Scan_Start_Answers_As_The_Licence_Says()
    {
        var client = await fixture.AdminClientAsync();
        var storageId = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));

        // The storage exists, so the start request gets past the storage lookup and is refused
        // with 400 and the not-activated licence key.
        var start = await client.PostAsJsonAsync("/api/scan/start", new { StorageId = storageId, Name = "now" });
        Assert.Equal(HttpStatusCode.BadRequest, start.StatusCode);
        Assert.Equal("REST_API_MSG_LICENSE_PRODUCT_NOT_ACTIVATED", (await start.JsonAsync()).GetProperty("responseKey").GetString());
        // A new ObjectId names no storage, and the not-found key comes back instead of the licence
        // key, so the storage lookup runs before the licence check; only the key is asserted here,
        // not the status.
        var noStorage = await client.PostAsJsonAsync("/api/scan/start", new { StorageId = ObjectId.GenerateNewId().ToString(), Name = "now" });
        Assert.Equal("REST_API_MSG_START_SCAN_FAILED_STORAGE_NOT_FOUND", (await noStorage.JsonAsync()).GetProperty("responseKey").GetString());
    }

    [Fact]
    public async Task Scan_Is_Read_By_Id_Sequence_And_Progress_Then_Stopped()
    {
        var client = await fixture.AdminClientAsync();
        var storageId = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));
        // The scan is left Running with no StopTime before it is read and then stopped.
        var scanId = await AddScanAsync(storageId, ScanningState.Running);

        // Each of the four read routes must succeed and contain the scan id somewhere in its body;
        // the substring match does not pin the response shape.
        foreach (var route in new[] { $"/api/scan/{scanId}", $"/api/scan/sequence/{scanId}", $"/api/scan/active/{scanId}", $"/api/scan/new_active/{scanId}" })
        {
            var response = await client.GetAsync(route);
            Assert.True(response.IsSuccessStatusCode, route + " " + await response.Content.ReadAsStringAsync());
            Assert.Contains(scanId, await response.Content.ReadAsStringAsync());
        }

        // A fresh ObjectId matches no record, so the plain read route answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/scan/{ObjectId.GenerateNewId()}")).StatusCode);
        // Stop takes no body; only the success status is checked, not the scan's state afterwards.
        var stop = await client.PostAsync($"/api/scan/stop/{scanId}", null);
        Assert.True(stop.IsSuccessStatusCode, await stop.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Storage_Scan_Counts_Scheduled_RealTime_And_Last_Completed()
    {
        var client = await fixture.AdminClientAsync();
        var storageId = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));
        await AddScanAsync(storageId, ScanningState.Completed);
        // One instant and one scheduled completed scan on a new storage make the finished counts 1
        // and 1; the scheduled scan is added second, so its StopTime is the later of the two and
        // its id is the one last_completed must return.
        var completed = await AddScanAsync(storageId, ScanningState.Completed, ScanType.Scheduled);

        var counts = await (await client.GetAsync($"/api/scan/finished/count/{storageId}")).JsonAsync();
        Assert.Equal(1, counts.GetProperty("instant").GetInt32());
        Assert.Equal(1, counts.GetProperty("scheduled").GetInt32());
        // The scheduled and real-time routes are checked only for the property names in their
        // bodies.
        Assert.Contains("scheduledScansCount", await client.GetStringAsync($"/api/scan/scheduled/{storageId}"));
        Assert.Contains("isRealTimeEnabled", await client.GetStringAsync($"/api/scan/realtime/{storageId}"));
        Assert.Contains(completed, await client.GetStringAsync($"/api/scan/last_completed/{storageId}"));
    }

    [Fact]
    public async Task Scans_Of_A_Storage_Are_Deleted()
    {
        var client = await fixture.AdminClientAsync();
        var storageId = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));
        var scanId = await AddScanAsync(storageId, ScanningState.Completed);

        // DeleteAsync takes no content, so the request is built by hand to carry the JSON array of
        // scan ids; afterwards the scan must read as 404.
        var delete = await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/scan/{storageId}") { Content = JsonContent.Create(new[] { scanId }) });
        Assert.True(delete.IsSuccessStatusCode, await delete.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/scan/{scanId}")).StatusCode);
        // An empty id array for the same storage is refused with 400.
        var empty = await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/scan/{storageId}") { Content = JsonContent.Create(Array.Empty<string>()) });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
    }

    [Fact]
    public async Task File_Processing_Per_Vendor_Answers_As_The_Licence_Says()
    {
        var client = await fixture.AdminClientAsync();
        var name = StorageSeed.Unique("s3");
        await StorageSeed.AddS3Async(fixture, name);

        foreach (var vendor in new[] { "amazonS3", "oneDrive", "box", "smb", "azureblob" })
        {
            // Every vendor segment gets the same body naming the S3 storage and one file path, and
            // each must answer 400 with the licence refusal key.
            var response = await client.PostAsJsonAsync($"/api/file/process/{vendor}", new { StorageName = name, Items = new[] { new { FilePath = "docs/a.txt" } } });
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
            Assert.Equal("REST_API_MSG_LICENSE_PRODUCT_NOT_ACTIVATED", (await response.JsonAsync()).GetProperty("responseKey").GetString());
        }
    }

    [Fact]
    public async Task Deep_Cdr_Revert_Of_An_Unknown_File_Is_Refused()
    {
        var client = await fixture.AdminClientAsync();
        // A fresh ObjectId names no file, so the revert is refused with 400 and the file-not-found
        // key.
        var revert = await client.PostAsync($"/api/deepcdr/revert/{ObjectId.GenerateNewId()}", null);
        Assert.Equal(HttpStatusCode.BadRequest, revert.StatusCode);
        Assert.Equal("REST_API_MSG_REVERT_ENCRYPTED_FILE_FAILED_FILE_NOT_FOUND", (await revert.JsonAsync()).GetProperty("responseKey").GetString());
    }

    [Fact]
    public void Real_Time_Scan_Keeps_The_Neighbouring_Scan_Ids()
    {
        // Converting with the flag true must carry the sequence's NextScanId "b" into the result.
        var scan = new ScanDto { ScanSequenceDto = new ScanSequenceDto { PreviousScanId = "a", NextScanId = "b" } };
        Assert.Equal("b", ScanDtoToRealTimeScanDtoConverter.Convert(scan, true).ScanSequenceDto?.NextScanId);
    }
}
