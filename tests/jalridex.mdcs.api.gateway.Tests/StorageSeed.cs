using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using jalridex.mdcs.models;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace jalridex.mdcs.api.gateway.Tests;

/// <summary>
/// Storages the licence refuses to add here, made by the same create and persist handlers the add pipeline runs,
/// and the licence service (014) the licence-gated routes ask, started once on a free port.
/// </summary>
internal static class StorageSeed
{
    public const string Bucket = "t2-gateway-bucket";
    private static readonly Lazy<int> LicenseService = new(StartLicenseService);

    public static AwsStorageParameters S3(string name) => new()
    {
        Name = name, ServiceUrl = "http://127.0.0.1:5000", AccessKeyId = "test", SecretAccessKey = "test",
        RegionEndpoint = "us-east-1", BucketName = Bucket, FolderLocation = "", StorageVendorType = StorageVendorType.AmazonS3
    };

    public static async Task<string> AddS3Async(GatewayFixture fixture, string name)
    {
        await EnsureBucketAsync();
        UseLicenseService();
        using var scope = fixture.Factory.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var created = await mediator.Send(new CreateAwsStorageCommandRequest { StorageParameters = S3(name) });
        await mediator.Send(new PersistStorageCommandRequest { Storage = created.Storage });
        UseChecklistService(); // the storage-added announcement waits for its answer
        await mediator.Publish(new NewStorageAddedNotification { StorageId = created.Storage.Id });
        return created.Storage.Id;
    }

    public static async Task EnsureBucketAsync()
    {
        using var s3 = new Amazon.S3.AmazonS3Client("test", "test", new Amazon.S3.AmazonS3Config { ServiceURL = "http://127.0.0.1:5000", ForcePathStyle = true });
        await s3.PutBucketAsync(Bucket);
        await s3.PutObjectAsync(new Amazon.S3.Model.PutObjectRequest { BucketName = Bucket, Key = "docs/a.txt", ContentBody = "hello" });
    }

    public static SmbStorageParameters Smb(string name, string password = "mdss", string folder = "") => new()
    {
        Name = name, SharePath = @"\\127.0.0.1\mdss" + (folder == "" ? "" : @"\" + folder), User = "root", Password = password,
        StorageVendorType = StorageVendorType.SmbCompatible
    };

    /// <summary>A new folder in the samba share (.ci/servers.sh), so each run's share path is a new storage.</summary>
    public static string NewShareFolder()
    {
        var folder = Unique("smb");
        Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(typeof(StorageSeed).Assembly.Location)!, "../../../../../.local/smb/share", folder));
        return folder;
    }

    public static async Task<string> AddSmbAsync(GatewayFixture fixture, string name)
    {
        using var scope = fixture.Factory.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var created = await mediator.Send(new CreateSmbStorageCommandRequest { StorageParameters = Smb(name) });
        await mediator.Send(new PersistStorageCommandRequest { Storage = created.Storage });
        UseChecklistService(); // the storage-added announcement waits for its answer
        await mediator.Publish(new NewStorageAddedNotification { StorageId = created.Storage.Id });
        return created.Storage.Id;
    }

    /// <summary>A Box storage of a new enterprise of the Box SDK replacement (BOX_STUB_ROOT) holding one managed user.</summary>
    public static async Task<string> AddBoxAsync(GatewayFixture fixture, string name, string userName, string login)
    {
        var enterprise = Unique("ent");
        var root = Environment.GetEnvironmentVariable("BOX_STUB_ROOT") is { Length: > 0 } r ? r : Path.Combine(Path.GetTempPath(), "box-stub");
        Directory.CreateDirectory(Path.Combine(root, enterprise, "users"));
        await System.IO.File.WriteAllTextAsync(Path.Combine(root, enterprise, "users", "u1.json"),
            JsonSerializer.Serialize(new { id = "u1", type = "user", name = userName, login, status = "active" }));
        var config = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(
            $$$"""{"boxAppSettings":{"clientID":"{{{enterprise}}}","clientSecret":"s","appAuth":{"publicKeyID":"k","privateKey":"p","passphrase":"x"}},"enterpriseID":"{{{enterprise}}}"}"""));
        using var scope = fixture.Factory.Services.CreateScope();
        var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();
        var created = await mediator.Send(new CreateBoxStorageCommandRequest { StorageParameters = new BoxStorageParameters
        {
            Name = name, Credentials = new Microsoft.AspNetCore.Http.FormFile(config, 0, config.Length, "Credentials", "config.json")
        } });
        await mediator.Send(new PersistStorageCommandRequest { Storage = created.Storage });
        return created.Storage.Id;
    }

    public static string Unique(string prefix) => $"{prefix}-{Guid.NewGuid():N}"[..(prefix.Length + 9)];

    public static async Task<JsonElement> JsonAsync(this HttpResponseMessage response) =>
        JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;

    public static void UseLicenseService() => _ = LicenseService.Value;

    private static readonly Lazy<int> ScanEngine = new(() => Start("stubs/ScanEngine", "ScanEngine.dll", port => [port.ToString()], null));
    private static readonly Lazy<int> LoggingService = new(() => Start("017_jalridexmdcsloggingservice", "jalridex.mdcs.logging.service.dll", _ => [], null));
    private static readonly Lazy<int> ChecklistService = new(() => Start("022_jalridexmdcssecuritychecklistser", "jalridex.mdcs.security.checklist.service.dll", _ => [], null));

    private static readonly Lazy<int> TerraformService = new(() => Start("025_jalridexmdcsterraformservice", "jalridex.mdcs.terraform.service.dll", _ => [], null));

    /// <summary>The EventBridge terraform service (025, with the terraform stand-in), which answers the gateway on the bus.</summary>
    public static void UseTerraformService() => _ = TerraformService.Value;

    /// <summary>The scanning-engine stand-in's port.</summary>
    public static int UseScanEngine() => ScanEngine.Value;

    /// <summary>The audit-log service (017), which answers the gateway's log and external-logger requests on the bus.</summary>
    public static void UseLoggingService() => _ = LoggingService.Value;

    /// <summary>The security checklist service (022), which makes a storage's checklist when it is added.</summary>
    public static void UseChecklistService() => _ = ChecklistService.Value;

    private static int StartLicenseService()
    {
        var port = Start("014_jalridexmdcslicenseservice", "jalridex.mdcs.license.service.dll", _ => [], "LICENSINGSERVICE_PORT");
        Environment.SetEnvironmentVariable("LICENSINGSERVICE_URL", "http://127.0.0.1");
        Environment.SetEnvironmentVariable("LICENSINGSERVICE_PORT", port.ToString());
        return port;
    }

    /// <summary>
    /// Starts a program of the tree from its build output (same configuration as the tests), stopped when the tests end;
    /// a port is picked and given as argument or environment variable, and waited for when it is used.
    /// </summary>
    private static int Start(string folder, string dll, Func<int, string[]> args, string? portVariable)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var output = new DirectoryInfo(Path.GetDirectoryName(typeof(StorageSeed).Assembly.Location)!);
        var directory = Path.GetFullPath(Path.Combine(output.FullName, "../../../../..", folder, "bin", output.Parent!.Name, output.Name));
        var start = new ProcessStartInfo("dotnet", [Path.Combine(directory, dll), .. args(port)])
            { WorkingDirectory = directory, RedirectStandardOutput = true };
        if (portVariable != null) start.Environment[portVariable] = port.ToString();
        if (!start.Environment.ContainsKey("TERRAFORM_PATH")) start.Environment["TERRAFORM_PATH"] = Path.GetFullPath(Path.Combine(output.FullName, "../../../../../stubs/terraform/terraform"));
        var process = Process.Start(start)!;
        process.OutputDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        // A watcher in its own session stops the program once the test process is gone (the test host may end
        // without running exit handlers).
        Process.Start("setsid", ["bash", "-c",
            $"while kill -0 {Environment.ProcessId} 2>/dev/null; do sleep 1; done; kill {process.Id} 2>/dev/null"])?.Dispose();
        if (portVariable == null && args(port).Length == 0)
        {
            Thread.Sleep(8000);
            return port;
        }

        for (var i = 0; i < 150; i++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) { Thread.Sleep(200); }
        }

        return port;
    }
}
