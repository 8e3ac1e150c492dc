/*
 * Drives TerraformScriptRunnerService through init, apply and destroy in a temporary directory,
 * using the executable found under stubs/terraform. GeneratedScript assembles a main.tf from the
 * provider, connection and destination builders. It declares the variables the script uses and
 * adds an output that echoes the secret key. Script supplies the metadata that carries the
 * credentials; its secret key is encrypted, so the output check shows it reaches terraform
 * decrypted. Each test gets its own directory, which Dispose deletes.
 */
using System.Text.Json;
using jalridex.mdcs.common;
using Xunit;

namespace jalridex.mdcs.terraform.Tests;

public sealed class TerraformRunnerTests : IDisposable
{
    /// <summary>
    /// Created for each test instance; Dispose removes it together with everything inside.
    /// </summary>
    private readonly string _directory = Directory.CreateTempSubdirectory("terraform-").FullName;
    private readonly ManagedAesFactory _aes = new();
    private readonly TerraformScriptRunnerService _runner;

    public TerraformRunnerTests()
    {
        // The pass-phrase must exist before ManagedAes encrypts the secret key or the runner reads
        // it. An existing value wins.
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable)))
            Environment.SetEnvironmentVariable(NaiveObfuscator.PassPhraseVariable, "terraform-tests-pass-phrase");
        // Walks up from the build output until a directory containing stubs/terraform/terraform is
        // found. If none exists, Parent becomes null and the loop throws.
        var stub = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(stub.FullName, "stubs", "terraform", "terraform")))
            stub = stub.Parent!;
        _runner = new TerraformScriptRunnerService(
            new TerraformProcessFactory(_aes, Path.Combine(stub.FullName, "stubs", "terraform", "terraform")));
    }

    public void Dispose() => Directory.Delete(_directory, true);

    private static string GeneratedScript()
    {
        var connection = new ApiDestinationConnection
        {
            Name = "scan-connection", AuthorizationType = "API_KEY",
            ApiKey = new KeyValuePair<string, string>(ApiDestinationConnection.ApiKeyTag, "var.api_key_value")
        };
        var destination = new ApiDestination
        {
            Name = "scan-destination", InvocationEndPoint = "https://scanner.example/webhook", HttpMethod = "POST",
            InvocationRateLimitPerSecond = 10, ConnectionArn = connection.GetArnPlaceholder()
        };
        // The three names match the var.access_key, var.secret_key and var.api_key_value
        // references used further down.
        var variables = string.Concat(new[] { "access_key", "secret_key", "api_key_value" }
                                          .Select(name => $"variable \"{name}\" {{}}\n"));
        // The pieces are joined with +, so their string forms are concatenated in order: provider
        // package, variables, provider block, connection, destination and then the output.
        return new AwsProviderPackage() + variables + new AwsProvider("var.access_key", "var.secret_key") { Region = "eu-west-1" }
               + connection + destination
               + "output \"secret_key\" {\n value = var.secret_key\n}\n";
    }

    /// <summary>
    /// With withMetadata false the script carries no credentials, and the failure tests rely on
    /// that.
    /// </summary>
    private EventBridgeTerraformScript Script(bool withMetadata) => new()
    {
        Type = TerraformProcessType.DeployingTerraform,
        Metadata = withMetadata
            ? new EventBridgeTerraformScriptMetadata
            {
                Region = "eu-west-1", AccessKey = "AKIA1", ApiValue = "api-key",
                SecretKey = _aes.CreateManagedAes().EncryptUtf8ToBase64("plain-secret")
            }
            : null
    };

    /// <summary>
    /// Re-reads terraform.tfstate from disk on every call, so each assertion sees the file as the
    /// latest command left it.
    /// </summary>
    private JsonElement State() => JsonDocument.Parse(File.ReadAllText(Path.Combine(_directory, "terraform.tfstate"))).RootElement;

    [Fact]
    public async Task GeneratedScript_IsInitialisedAppliedAndDestroyedThroughTheCli()
    {
        await File.WriteAllTextAsync(Path.Combine(_directory, "main.tf"), GeneratedScript());
        var script = Script(withMetadata: true);

        Assert.True(await _runner.ExecuteTerraformInitialization(_directory, script));
        Assert.True(await _runner.ExecuteTerraformCommand(_directory, TerraformCommandEnum.Apply, script));

        // After apply, the state must list exactly the connection resource and the API destination
        // resource.
        Assert.Equal(["aws_cloudwatch_event_api_destination", "aws_cloudwatch_event_connection"],
                     State().GetProperty("resources").EnumerateArray().Select(r => r.GetProperty("type").GetString()).Order());
        // The output holds the plain text, which shows the encrypted SecretKey was decrypted
        // before it reached terraform.
        Assert.Equal("plain-secret", State().GetProperty("outputs").GetProperty("secret_key").GetProperty("value").GetString());

        Assert.True(await _runner.ExecuteTerraformCommand(_directory, TerraformCommandEnum.Destroy, script));
        Assert.Equal(0, State().GetProperty("resources").GetArrayLength());
    }

    [Fact]
    public async Task Command_FailsWithoutTheCredentialsTheScriptNeeds()
    {
        await File.WriteAllTextAsync(Path.Combine(_directory, "main.tf"), GeneratedScript());

        Assert.True(await _runner.ExecuteTerraformInitialization(_directory, Script(withMetadata: false)));
        // Init needs no credentials, but apply without them fails and leaves no state file.
        Assert.False(await _runner.ExecuteTerraformCommand(_directory, TerraformCommandEnum.Apply, Script(withMetadata: false)));
        Assert.False(File.Exists(Path.Combine(_directory, "terraform.tfstate")));
    }

    [Fact]
    public async Task Initialization_FailsForAnEmptyScript()
    {
        await File.WriteAllTextAsync(Path.Combine(_directory, "main.tf"), "");

        // With an empty main.tf even init fails.
        Assert.False(await _runner.ExecuteTerraformInitialization(_directory, Script(withMetadata: false)));
    }
}
