/*
 * Each test first prepares what it needs through StorageSeed, either a service that answers on the
 * bus or an S3 or SMB storage, then calls the gateway over HTTP as an admin. Work done by other
 * services lands later, so several tests poll up to 60 times at 500 ms, about 30 seconds, before
 * the final assert. Storage names are unique per test, so text searches over shared lists find
 * only this test's records.
 */
using System.Net;
using System.Net.Http.Json;
using jalridex.mdcs.eventbus;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>
/// Security checklist, audit log and external loggers (answered by 017 on the bus), reports and charts, the EventBridge
/// real-time set-up (answered by 025 on the bus) and onboarding.
/// </summary>
[Collection(nameof(GatewayCollection))]
public sealed class MiscTests(GatewayFixture fixture)
{
    [Fact]
    public async Task Audit_Log_Holds_The_Gateway_Audits()
    {
        StorageSeed.UseLoggingService();
        var client = await fixture.AdminClientAsync();
        var name = StorageSeed.Unique("s3");
        var id = await StorageSeed.AddS3Async(fixture, name);
        await client.DeleteAsync($"/api/storage/{id}");

        // Audits arrive asynchronously, so the first fifty are polled until the deleted storage's
        // name shows up.
        for (var i = 0; i < 60 && !(await client.GetStringAsync("/api/audit/0/50")).Contains(name); i++)
            await Task.Delay(500);
        Assert.Contains(name, await client.GetStringAsync("/api/audit/0/50"));
        // A start index that is not a number is refused with BadRequest.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("/api/audit/x/10")).StatusCode);
    }

    [Fact]
    public async Task External_Syslog_Logger_Is_Added_Listed_Switched_And_Deleted()
    {
        StorageSeed.UseLoggingService();
        var client = await fixture.AdminClientAsync();
        // Random.Next excludes the upper bound, so the port is from 20000 to 59999.
        var port = Random.Shared.Next(20000, 60000);
        var add = await client.PostAsJsonAsync("/api/externallogger/udpSyslog",
            new { IsEnabled = false, LoggerType = 0, ServerAddress = "127.0.0.1", Port = port, Format = 0, Facility = 16 });
        Assert.True(add.IsSuccessStatusCode, await add.Content.ReadAsStringAsync());
        // The new logger's id is read from the externalLogger object in the reply.
        var id = (await add.JsonAsync()).GetProperty("externalLogger").GetProperty("id").GetString();
        Assert.Contains(id!, await client.GetStringAsync("/api/externallogger"));

        // The status route takes the logger id and the new flag in one body.
        Assert.True((await client.PutAsJsonAsync("/api/externallogger/status", new { Id = id, IsEnabled = true })).IsSuccessStatusCode);
        Assert.True((await client.DeleteAsync($"/api/externallogger/{id}")).IsSuccessStatusCode);
        // After delete the id must be gone from the listing.
        Assert.DoesNotContain(id!, await client.GetStringAsync("/api/externallogger"));
    }

    [Fact]
    public async Task Security_Checklist_Is_Made_For_A_New_Storage_And_Switched()
    {
        StorageSeed.UseChecklistService();
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));

        HttpResponseMessage checklist = null!;
        // The response is assigned inside the loop condition, so the last one is kept and its body
        // explains a failure if the checklist never appears.
        for (var i = 0; i < 60 && !(checklist = await client.GetAsync($"/api/security-checklist/{id}")).IsSuccessStatusCode; i++)
            await Task.Delay(500);
        Assert.True(checklist.IsSuccessStatusCode, await checklist.Content.ReadAsStringAsync());
        Assert.True((await client.GetAsync($"/api/security-checklist/{id}/info")).IsSuccessStatusCode);

        var enable = await client.PatchAsJsonAsync("/api/security-checklist", new { StorageId = id, IsEnabled = true });
        Assert.True(enable.IsSuccessStatusCode, await enable.Content.ReadAsStringAsync());
        var verify = await client.PutAsync($"/api/security-checklist/{id}/verify", null);
        Assert.True(verify.IsSuccessStatusCode, await verify.Content.ReadAsStringAsync());
        Assert.True((await client.PutAsync($"/api/security-checklist/{id}/enable-all", null)).IsSuccessStatusCode);
        // After enable-all, the first item's id is read so that one item can be switched off
        // alone.
        var itemId = (await (await client.GetAsync($"/api/security-checklist/{id}")).JsonAsync()).GetProperty("items")[0].GetProperty("id").GetString();
        var item = await client.PutAsJsonAsync($"/api/security-checklist/{id}/item", new { Id = itemId, IsEnabled = false });
        Assert.True(item.IsSuccessStatusCode, await item.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Report_And_Chart_Cover_A_Storage()
    {
        var client = await fixture.AdminClientAsync();
        var name = StorageSeed.Unique("s3");
        var id = await StorageSeed.AddS3Async(fixture, name);

        var report = await client.GetAsync($"/api/report?storageId={id}&startIndex=0&count=10");
        Assert.True(report.IsSuccessStatusCode, await report.Content.ReadAsStringAsync());
        var chart = await (await client.GetAsync($"/api/report/chart/{id}/LastWeek")).JsonAsync();
        // A LastWeek chart has one entry per day, seven in all.
        Assert.Equal(7, chart.GetProperty("scanChartMap").EnumerateObject().Count());
    }

    [Fact]
    public async Task EventBridge_Script_Is_Generated_And_Read_For_An_S3_Storage()
    {
        StorageSeed.UseTerraformService();
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));

        var generate = await client.PostAsJsonAsync("/api/eventbridgeterraform", new
        {
            IsEnabled = true, StorageId = id, Region = "us-east-1", ApiEndpoint = "https://gateway.example.com/api/webhook/aws",
            BucketName = StorageSeed.Bucket, ApiValue = Guid.NewGuid().ToString(), AccessKey = "test", SecretKey = "test", Prefix = ""
        });
        Assert.True(generate.IsSuccessStatusCode, await generate.Content.ReadAsStringAsync());
        // The stored script is read back and must name the bucket it was made for.
        Assert.Contains(StorageSeed.Bucket, await client.GetStringAsync($"/api/eventbridgeterraform/{id}"));
        var smb = await StorageSeed.AddSmbAsync(fixture, StorageSeed.Unique("smb"));
        // The same read for an SMB storage is refused, as these scripts exist only for S3
        // storages.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync($"/api/eventbridgeterraform/{smb}")).StatusCode);
    }

    [Fact]
    public async Task Deleting_An_S3_Storage_Removes_Its_EventBridge_Workspace_And_Script()
    {
        StorageSeed.UseTerraformService();
        var client = await fixture.AdminClientAsync();
        var id = await StorageSeed.AddS3Async(fixture, StorageSeed.Unique("s3"));
        Assert.True((await client.PostAsJsonAsync("/api/eventbridgeterraform", new
        {
            IsEnabled = true, StorageId = id, Region = "us-east-1", ApiEndpoint = "https://gateway.example.com/api/webhook/aws",
            BucketName = StorageSeed.Bucket, ApiValue = Guid.NewGuid().ToString(), AccessKey = "test", SecretKey = "test", Prefix = ""
        })).IsSuccessStatusCode);
        // Running Apply makes the workspace write terraform.tfstate; that file appearing shows the
        // run has finished.
        Assert.True((await client.PostAsJsonAsync("/api/eventbridgeterraform/run", new { StorageId = id, TerraformCommand = TerraformCommandEnum.Apply })).IsSuccessStatusCode);
        // 025's workspace: TERRAFORM_WORKING_DIRECTORY is unset, so under the temp folder.
        var workspace = Path.Combine(Path.GetTempPath(), "mdss-terraform", "eventbridge_" + id);
        for (var i = 0; i < 60 && !File.Exists(Path.Combine(workspace, "terraform.tfstate")); i++) await Task.Delay(500);
        Assert.True(File.Exists(Path.Combine(workspace, "terraform.tfstate")));

        // Deleting the storage starts removal of its script and workspace, which completes
        // asynchronously.
        Assert.True((await client.DeleteAsync($"/api/storage/{id}")).IsSuccessStatusCode);

        var bus = fixture.Factory.Services.GetRequiredService<IEventBusService>();
        // A local function, so each poll sends a fresh RPC.
        Task<GetTerraformScriptRpcResponse> Script() => bus.PublishRpc<GetTerraformScriptRpcResponse>(new RetrieveTerraformScriptRpcEvent { StorageId = id });
        for (var i = 0; i < 60 && (await Script()).Result != GetTerraformScriptRpcResponse.ResultType.NotFound; i++) await Task.Delay(500);
        Assert.Equal(GetTerraformScriptRpcResponse.ResultType.NotFound, (await Script()).Result);
        // The folder is checked only once the script is gone.
        Assert.False(Directory.Exists(workspace));
    }

    [Fact]
    public async Task Onboarding_Is_Read_And_Finished()
    {
        var client = await fixture.AdminClientAsync();
        Assert.True((await client.PostAsync("/api/onboarding", null)).IsSuccessStatusCode);
        // After the POST, the GET must report isOnboardingDone as true.
        Assert.True((await (await client.GetAsync("/api/onboarding")).JsonAsync()).GetProperty("isOnboardingDone").GetBoolean());
    }
}
