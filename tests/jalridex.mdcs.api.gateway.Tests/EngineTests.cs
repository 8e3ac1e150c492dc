/*
 * Drives the gateway's engine-server and pool routes through an admin HTTP client from the shared
 * fixture. Pools get unique names, and their ids are found by name in the pool listing, not read
 * from the create reply. The tests cover duplicate pool names, server checks (loopback refused,
 * unreachable rejected), listing, deleting a server written straight through the provider, the
 * pool announcement on the bus, and pool rename and delete.
 */
using System.Net;
using System.Net.Http.Json;
using jalridex.mdcs.data.layer;
using jalridex.mdcs.models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>Scanning-engine servers (the engine stand-in, reached by host name: loopback addresses are refused) and pools.</summary>
[Collection(nameof(GatewayCollection))]
public sealed class EngineTests(GatewayFixture fixture)
{
    [Fact]
    public async Task Engine_Server_Is_Tested_Added_To_A_Pool_And_Listed()
    {
        // Starts the scan engine for this test and returns the port it listens on.
        var port = StorageSeed.UseScanEngine();
        var client = await fixture.AdminClientAsync();
        var pool = StorageSeed.Unique("pool");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/corepool", new { Name = pool })).StatusCode);
        // The same name a second time is refused, so pool names must be unique.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/corepool", new { Name = pool })).StatusCode);
        // The id is found by the pool's unique name in the listing's entries array.
        var poolId = (await (await client.GetAsync("/api/corepool")).JsonAsync()).GetProperty("entries").EnumerateArray()
            .Single(p => p.GetProperty("name").GetString() == pool).GetProperty("id").GetString();

        var add = await client.PostAsJsonAsync("/api/metadefendercore", new { Url = $"http://localhost:{port}", CorePoolId = poolId });
        Assert.Equal("REST_API_MSG_ADD_METADEFENDER_CORE_SERVER_SUCCESS", (await add.JsonAsync()).GetProperty("responseKey").GetString());
        var loopback = await client.PostAsJsonAsync("/api/metadefendercore", new { Url = $"http://127.0.0.1:{port}", CorePoolId = poolId });
        Assert.Equal(HttpStatusCode.BadRequest, loopback.StatusCode);
        // Nothing answers on port 9 here, so the gateway's connection test fails and it replies
        // with the settings-invalid key rather than a status code alone.
        var unreachable = await client.PostAsJsonAsync("/api/metadefendercore", new { Url = "http://localhost:9", CorePoolId = poolId });
        Assert.Equal("REST_API_MSG_METADEFENDER_CORE_SETTINGS_INVALID", (await unreachable.JsonAsync()).GetProperty("responseKey").GetString());

        var servers = (await (await client.GetAsync($"/api/metadefendercore?corePoolId={poolId}")).JsonAsync()).GetProperty("entries");
        // Only the first add succeeded, so the pool must hold exactly one server.
        var serverId = Assert.Single(servers.EnumerateArray()).GetProperty("id").GetString();
        Assert.Contains($"localhost:{port}", await client.GetStringAsync($"/api/metadefendercore/{serverId}"));
        // The pool listing carries the ids of the servers in each pool.
        Assert.Contains(serverId!, await client.GetStringAsync("/api/corepool"));
    }

    [Fact]
    public async Task Engine_Server_Added_Before_Any_Pool_Is_Deleted()
    {
        var client = await fixture.AdminClientAsync();
        // Written through the provider with no pool id, skipping the checks the add route makes.
        var server = new MetaDefenderCore { Id = MongoDB.Bson.ObjectId.GenerateNewId().ToString(), Url = "http://localhost:9/", Timeout = TimeSpan.FromHours(1) };
        await fixture.Factory.Services.GetRequiredService<IMetaDefenderCoreProvider>().Add(server); // no pool existed to put it in
        var deleted = await client.DeleteAsync($"/api/metadefendercore/{server.Id}");
        // The reply body is the assert message, so a failed delete shows the gateway's reason.
        Assert.True(deleted.IsSuccessStatusCode, await deleted.Content.ReadAsStringAsync());
    }

    /// <summary>The pool's announcement goes with the routing key the load balancer (015) binds (041 adds the priority).</summary>
    [Fact]
    public async Task Added_Pool_Is_Announced_To_The_Load_Balancer()
    {
        var client = await fixture.AdminClientAsync();
        // The probe is bound before the pool is created, so the announcement sent on create is
        // caught.
        await using var loadBalancer = await BusProbe.BindAsync("gateway_load_balancer", "core_pool_updated_Low");
        var pool = StorageSeed.Unique("pool");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/corepool", new { Name = pool })).StatusCode);
        var poolId = (await (await client.GetAsync("/api/corepool")).JsonAsync()).GetProperty("entries").EnumerateArray()
            .Single(p => p.GetProperty("name").GetString() == pool).GetProperty("id").GetString();
        // ReceiveAsync is given the new pool's id to match.
        Assert.NotNull(await loadBalancer.ReceiveAsync(poolId!));
    }

    [Fact]
    public async Task Pool_Is_Renamed_And_Deleted()
    {
        var client = await fixture.AdminClientAsync();
        var pool = StorageSeed.Unique("pool");
        await client.PostAsJsonAsync("/api/corepool", new { Name = pool });
        var poolId = (await (await client.GetAsync("/api/corepool")).JsonAsync()).GetProperty("entries").EnumerateArray()
            .Single(p => p.GetProperty("name").GetString() == pool).GetProperty("id").GetString();

        // Renaming is a PUT carrying the id and the new name; the listing must then show the new
        // name.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("/api/corepool", new { Id = poolId, Name = pool + "-x" })).StatusCode);
        Assert.Contains(pool + "-x", await client.GetStringAsync("/api/corepool"));
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/corepool/{poolId}")).StatusCode);
        // A second delete of the same id finds no pool and gets NotFound.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/corepool/{poolId}")).StatusCode);
    }
}
