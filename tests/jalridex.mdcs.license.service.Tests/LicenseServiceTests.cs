/*
 * Starts the license gRPC service in-process with Program.GrpcServerStartup and calls it over a
 * real loopback channel. One fixture host is shared by every test in the class, so anything the
 * service stores carries over between tests. The tests cover the deployment id, refused offline
 * activation, online activation, validation with no licence, and user counts for new S3 and Box
 * storages.
 */
using System.Net;
using System.Net.Sockets;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Hosting;
using Serilog;
using Xunit;

namespace jalridex.mdcs.license.service.Tests;

/// <summary>Runs the service with Program's own startup (Redis and the MongoDB stand-in on loopback).</summary>
public sealed class LicenseServiceFixture : IDisposable
{
    private readonly IHost _host;
    public GrpcChannel Channel { get; }

    public LicenseServiceFixture()
    {
        // Port 0 makes the OS pick a free port. The port is read and the listener stopped so
        // Kestrel can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // Kestrel is limited to HTTP/2 because gRPC over plain http cannot negotiate HTTP/2
        // through TLS.
        _host = Host.CreateDefaultBuilder().UseSerilog().ConfigureWebHostDefaults(b => b
            .ConfigureKestrel(o => o.Listen(IPAddress.Loopback, port, l => l.Protocols = HttpProtocols.Http2))
            .UseStartup<Program.GrpcServerStartup>()).Build();
        // Start blocks until the server is listening, so the channel below can be used straight
        // away.
        _host.Start();
        Channel = GrpcChannel.ForAddress($"http://127.0.0.1:{port}");
    }

    public void Dispose()
    {
        // The channel is closed first. The host is then stopped synchronously, since Dispose
        // cannot await.
        Channel.Dispose();
        _host.StopAsync().GetAwaiter().GetResult();
        _host.Dispose();
    }
}

public sealed class LicenseServiceTests(LicenseServiceFixture fixture) : IClassFixture<LicenseServiceFixture>
{
    /// <summary>
    /// Builds a new client over the shared channel on every access, so tests share no client state.
    /// </summary>
    private Licensing.LicensingClient Licensing => new(fixture.Channel);

    [Fact]
    public async Task DeploymentIdComesFromTheLicenceTool()
    {
        var reply = await Licensing.GetCurrentDeploymentIdAsync(new Empty());
        // The deployment id is expected to be exactly 32 lowercase hex characters.
        Assert.Matches("^[0-9a-f]{32}$", reply.DeploymentId);
    }

    [Fact]
    public async Task ActivationWithAnUnsignedLicenceIsRefusedAndNothingIsStored()
    {
        var deploymentId = (await Licensing.GetCurrentDeploymentIdAsync(new Empty())).DeploymentId;
        // The content names the real deployment and a far expiration but carries no signature, so
        // only the missing signature can cause the refusal.
        var reply = await Licensing.OfflineActivationAsync(new OfflineActivationRequest
        {
            LicenseContent = $"deployment: {deploymentId}\nexpiration: 2099-01-01\n"
        });

        Assert.Equal(ActivationResponse.Types.ActivationResult.Failure, reply.ActivationResult);
        Assert.EndsWith("LICENSE_CONTENT_NOT_VALID", reply.ResponseKey);
        // The refused activation must store nothing, so GetLicense still fails with NotFound.
        // Later tests that expect no licence depend on this.
        var e = await Assert.ThrowsAsync<RpcException>(async () => await Licensing.GetLicenseAsync(new GetLicenseRequest()));
        Assert.Equal(StatusCode.NotFound, e.StatusCode);
    }

    [Fact]
    public async Task OnlineActivationWithoutAnActivationServerFails()
    {
        // Any key is expected to fail here, because no activation server is available to the
        // service.
        var reply = await Licensing.OnlineActivationAsync(new OnlineActivationRequest { ActivationKey = "ANY-KEY" });
        Assert.Equal(ActivationResponse.Types.ActivationResult.Failure, reply.ActivationResult);
    }

    [Fact]
    public async Task ValidationWithoutALicenceReportsNotFound()
    {
        var reply = await Licensing.ValidateLicenseAsync(new ValidateLicenseRequest());
        Assert.Equal(LicenseValidationResponse.Types.ValidationResult.NotFound, reply.ValidationResult);
    }

    [Fact]
    public async Task ANewS3StorageAddsOneUserToTheRefreshedCount()
    {
        var storageLicensing = new StorageLicensing.StorageLicensingClient(fixture.Channel);
        // The refresh comes first, so the count for the new storage is taken against an up-to-date
        // total.
        await storageLicensing.RefreshStorageLicenseAsync(new StorageMessage { StorageVendorType = StorageVendorTypeMessage.AmazonS3 });
        var reply = await storageLicensing.RequestCountUsersForNewStorageAsync(new CountUsersForNewStorageRequest
        {
            Name = "new-s3", StorageVendorType = StorageVendorTypeMessage.AmazonS3
        });

        Assert.Equal(CountUsersResponse.Types.Result.Success, reply.Result);
        Assert.True(reply.UsersCountOnNewStorage >= 1);
    }

    [Fact]
    public async Task ANewBoxStorageAddsTheUsersOfItsEnterprise()
    {
        // A fresh 32-character hex enterprise id gives this run its own user folder, so files from
        // earlier runs are not counted.
        var enterprise = Guid.NewGuid().ToString("N");
        // The secret fields are sent encrypted and Base64-encoded with the common AES factory.
        var aes = new jalridex.mdcs.common.ManagedAesFactory().CreateManagedAes();
        var request = new CountUsersForNewStorageRequest
        {
            Name = "new-box", StorageVendorType = StorageVendorTypeMessage.Box,
            BoxStorage = new()
            {
                BoxSource = new(),
                BoxCredentials = new()
                {
                    ClientId = "app", EnterpriseId = enterprise, JwtPublicKeyId = "kid", ClientSecret = aes.EncryptUtf8ToBase64("secret"),
                    PrivateKey = aes.EncryptUtf8ToBase64("key"), JwtPrivateKeyPassword = aes.EncryptUtf8ToBase64("pass")
                }
            }
        };
        var storageLicensing = new StorageLicensing.StorageLicensingClient(fixture.Channel);
        var before = await storageLicensing.RequestCountUsersForNewStorageAsync(request);
        var root = Environment.GetEnvironmentVariable("BOX_STUB_ROOT");
        // The users folder sits under BOX_STUB_ROOT, or under a box-stub folder in the temp
        // directory when that variable is blank. File.WriteAllText does not create folders, so
        // this folder must already exist after the first count.
        var users = Path.Combine(string.IsNullOrWhiteSpace(root) ? Path.Combine(Path.GetTempPath(), "box-stub") : root, enterprise, "users");
        foreach (var id in new[] { "u1", "u2" })
            File.WriteAllText(Path.Combine(users, id + ".json"), $"{{\"id\":\"{id}\",\"type\":\"user\",\"name\":\"{id}\",\"login\":\"{id}@example.com\"}}");

        var after = await storageLicensing.RequestCountUsersForNewStorageAsync(request);

        Assert.Equal(CountUsersResponse.Types.Result.Success, after.Result);
        // Writing two user files, u1 and u2, should raise the count by exactly two. For example, a
        // before count of 0 must become 2.
        Assert.Equal(before.UsersCountOnNewStorage + 2, after.UsersCountOnNewStorage);
    }
}
