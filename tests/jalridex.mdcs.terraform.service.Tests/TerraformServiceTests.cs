/*
 * End-to-end tests of the terraform service over the event bus. The fixture is shared by all tests
 * in the class. It sets the pass-phrase, the terraform path and a temporary working directory
 * before Program.ConfigureServices builds the container. It then starts the service and opens a
 * separate bus connection that the tests publish on. Each test instance has its own storage id, so
 * scripts and state files don't collide across tests sharing the one service.
 */
using jalridex.mdcs.common;
using jalridex.mdcs.eventbus;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Bson;
using Xunit;

namespace jalridex.mdcs.terraform.service.Tests;

/// <summary>
/// Starts the service from the program's registrations against the local MongoDB stand-in,
/// RabbitMQ and the terraform stand-in, and drives it over a second bus connection.
/// </summary>
public sealed class TerraformServiceFixture
{
    public ServiceProvider Services { get; }
    public EventBus Driver { get; }

    public TerraformServiceFixture()
    {
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "terraform-service-tests");
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Searches upward from the build output for the stubs/terraform/terraform executable.
        while (!File.Exists(Path.Combine(root.FullName, "stubs", "terraform", "terraform")))
            root = root.Parent!;
        // Both variables are set before the container is built and the service started, so they
        // are already in place when first read.
        Environment.SetEnvironmentVariable(TerraformProcessFactory.TerraformPathVariable, Path.Combine(root.FullName, "stubs", "terraform", "terraform"));
        Environment.SetEnvironmentVariable("TERRAFORM_WORKING_DIRECTORY", Directory.CreateTempSubdirectory("terraform-service-").FullName);

        var services = new ServiceCollection();
        Program.ConfigureServices(services);
        Services = services.BuildServiceProvider();
        // Nothing else starts the service here, so OnStarted is called directly.
        Services.GetRequiredService<IEventBridgeTerraformService>().OnStarted();
        Driver = new EventBusFactory().CreateEventBus(10, Environment.GetEnvironmentVariable("RABBITMQ_HOST") ?? "127.0.0.1", 5672);
        // A fixed one-second pause before any test publishes.
        Thread.Sleep(1000);
    }
}

public sealed class TerraformServiceTests(TerraformServiceFixture fixture) : IClassFixture<TerraformServiceFixture>
{
    /// <summary>
    /// Field initialisers run per test instance, so every test gets a new id.
    /// </summary>
    private readonly string _storageId = ObjectId.GenerateNewId().ToString();

    /// <summary>
    /// Publishes an RPC and awaits its typed reply. The apiEndpoint parameter can be overridden to
    /// reach the empty-endpoint error path.
    /// </summary>
    private Task<GenerateTerraformScriptRpcResponse> Generate(string apiEndpoint = "https://mdss.local/api/webhook") =>
        fixture.Driver.PublishRpc<GenerateTerraformScriptRpcResponse>(new GenerateEventBridgeTerraformScriptRpcEvent
        {
            StorageId = _storageId, AccessKey = "AKIATEST", SecretKey = "secret", BucketName = "bucket-" + _storageId,
            ApiEndpoint = apiEndpoint, ApiValue = "api-key", Region = "us-east-1", IsEnabled = true
        }, Events.GetOptions(Events.GenerateTerraformScript));

    private Task<GetTerraformScriptRpcResponse> Get() =>
        fixture.Driver.PublishRpc<GetTerraformScriptRpcResponse>(new RetrieveTerraformScriptRpcEvent { StorageId = _storageId }, Events.GetOptions(Events.GetTerraformScript));

    /// <summary>
    /// Polls the condition up to 100 times, 100 ms apart, about ten seconds in all, and returns
    /// without error on timeout. The assertion that follows then reports any failure.
    /// </summary>
    private static async Task Until(Func<Task<bool>> condition)
    {
        for (var i = 0; i < 100 && !await condition(); i++) await Task.Delay(100);
    }

    [Fact]
    public async Task Generate_StoresTheScript_AndGetReturnsIt()
    {
        var generated = await Generate();
        Assert.Equal(RpcResponse.ResultType.Success, generated.Result);
        // The bucket name must appear in the generated script as a single-element list.
        Assert.Contains("name = [\"bucket-" + _storageId + "\"]", generated.TerraformScript);

        var got = await Get();
        Assert.Equal(GetTerraformScriptRpcResponse.ResultType.Success, got.Result);
        Assert.Equal(generated.TerraformScript, got.TerraformScript);
        Assert.Equal("bucket-" + _storageId, got.BucketName);
    }

    [Fact]
    public async Task Generate_WithoutAWebhookEndpoint_FailsAndStoresNothing()
    {
        Assert.Equal(RpcResponse.ResultType.Error, (await Generate(apiEndpoint: "")).Result);
        // When nothing was stored, Get is expected to answer Warning rather than Success.
        Assert.Equal(GetTerraformScriptRpcResponse.ResultType.Warning, (await Get()).Result);
    }

    [Fact]
    public async Task Run_AppliesTheScriptThroughTheCli_AndCleanRemovesEverything()
    {
        await Generate();
        var states = fixture.Services.GetRequiredService<ITerraformStateFileProvider>();

        // Run and Clean are plain publishes with no reply, so the test polls the state-file
        // provider until the effect shows.
        await fixture.Driver.Publish(new RunEventBridgeTerraformScriptEvent { StorageId = _storageId, TerraformCommand = (int)TerraformCommandEnum.Apply }, Events.GetOptions(Events.RunTerraformScript));
        await Until(async () => await states.GetByStorageId(_storageId, default) is not null);
        Assert.NotNull(await states.GetByStorageId(_storageId, default));

        await fixture.Driver.Publish(new CleanEventBridgeTerraformEnvEvent { StorageId = _storageId }, Events.GetOptions(Events.CleanTerraformEnvironment));
        await Until(async () => await states.GetByStorageId(_storageId, default) is null);
        Assert.Null(await states.GetByStorageId(_storageId, default));
        // After clean, the expected Get result is NotFound.
        Assert.Equal(GetTerraformScriptRpcResponse.ResultType.NotFound, (await Get()).Result);
    }
}
