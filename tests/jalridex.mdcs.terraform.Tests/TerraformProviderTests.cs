/*
 * Checks that the terraform script and state-file providers store documents in MongoDB, read them
 * back by storage id and delete them. Database starts one MongoServer on a free loopback port, the
 * first time a test needs it. It waits until the server accepts TCP connections before handing a
 * TerraformDatabase to the providers.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using MongoDB.Bson;
using Xunit;

namespace jalridex.mdcs.terraform.Tests;

public sealed class TerraformProviderTests
{
    private static readonly Lazy<TerraformDatabase> Database = new(() =>
    {
        // Binding to port 0 lets the OS choose a free port. The listener is stopped at once so
        // that the server can bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _ = Task.Run(() => MongoServer.Program.Main([port.ToString()]));
        // Polls up to 50 times at 100 ms intervals, about five seconds. If the server never
        // answers, the loop ends without error and the database is returned anyway.
        for (var i = 0; i < 50; i++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", port);
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        return new TerraformDatabase($"mongodb://127.0.0.1:{port}");
    });

    [Fact]
    public async Task ScriptAndState_AreStoredAndReadBackByStorageId_AndDeleted()
    {
        var scripts = new TerraformScriptProvider(Database.Value);
        var states = new TerraformStateFileProvider(Database.Value);
        // A new ObjectId string keeps this test's documents apart from any others in the database.
        var storageId = ObjectId.GenerateNewId().ToString();
        await scripts.Add(new EventBridgeTerraformScript
        {
            StorageId = storageId,
            Type = TerraformProcessType.DeployingTerraform,
            File = new BinaryFile { Name = "terraformScript.tf", Content = Encoding.ASCII.GetBytes("terraform {}") },
            Metadata = new EventBridgeTerraformScriptMetadata { StorageId = storageId, Region = "eu-west-1", IsEventBridgeEnabled = true }
        });
        await states.Add(new EventBridgeTerraformStateFile
        {
            StorageId = storageId, BinaryFile = new BinaryFile { Name = "terraform.tfstate", Content = [1, 2, 3] }
        }, CancellationToken.None);

        var script = await scripts.GetByStorageId(storageId);
        var state = await states.GetByStorageId(storageId, CancellationToken.None);

        Assert.Equal("terraform {}", Encoding.ASCII.GetString(script!.File!.Content!));
        // The metadata must come back as the derived EventBridge metadata type, with its fields,
        // not only as its base type.
        var metadata = Assert.IsType<EventBridgeTerraformScriptMetadata>(script.Metadata);
        Assert.Equal(("eu-west-1", true), (metadata.Region, metadata.IsEventBridgeEnabled));
        Assert.Equal(new byte[] { 1, 2, 3 }, state!.BinaryFile!.Content);
        // Delete is expected to return true only for the call that removes the document; a second
        // delete of the same id gives false.
        Assert.True(await scripts.Delete(script.Id!));
        Assert.False(await scripts.Delete(script.Id!));
        Assert.Null(await scripts.GetByStorageId(storageId));
        Assert.True(await states.Delete(state.Id!, CancellationToken.None));
    }
}
