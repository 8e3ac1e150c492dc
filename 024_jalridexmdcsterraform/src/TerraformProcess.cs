/*
 * Starts the terraform executable for one command described by TerraformProcessOptions, waits for
 * it and reports success as exit code zero. Run builds the argument list from the command and adds
 * the automation setting. When metadata is present it also adds the input variables, then reads
 * both output streams while waiting. Standard output is logged at debug level, and standard error
 * is logged at error level only when the run fails.
 */
using System.Diagnostics;
using jalridex.mdcs.common;

namespace jalridex.mdcs.terraform;

/// <summary>
/// Runs one terraform command in the script's working directory, without prompts. When the run
/// carries EventBridge metadata, its values reach the script as the input variables access_key,
/// secret_key (decrypted), region and api_key_value (TF_VAR_*), so no secret is written into the
/// script itself.
/// </summary>
internal sealed class TerraformProcess : ITerraformProcess
{
    private readonly string _terraformPath;
    private readonly TerraformProcessOptions _options;
    private readonly IManagedAesFactory _managedAesFactory;

    public TerraformProcess(string terraformPath, TerraformProcessOptions options, IManagedAesFactory managedAesFactory)
    {
        _terraformPath = terraformPath;
        _options = options;
        _managedAesFactory = managedAesFactory;
    }

    public async Task<bool> Run(CancellationToken cancellationToken = default)
    {
        // A run cancelled before it starts never launches the process.
        cancellationToken.ThrowIfCancellationRequested();
        // The lowercased enum name is the terraform subcommand, e.g. Apply gives "apply".
        var command = _options.TerraformCommandEnum.ToString().ToLowerInvariant();
        var startInfo = new ProcessStartInfo(_terraformPath)
        {
            WorkingDirectory = _options.WorkingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false
        };
        // ArgumentList passes each argument as its own item, so no quoting is needed. For example,
        // Destroy runs terraform destroy -input=false -auto-approve -no-color.
        startInfo.ArgumentList.Add(command);
        foreach (var argument in GetArguments(_options.TerraformCommandEnum))
            startInfo.ArgumentList.Add(argument);
        // Setting TF_IN_AUTOMATION tells terraform that the run is not interactive.
        startInfo.Environment["TF_IN_AUTOMATION"] = "1";
        if (_options.ProcessMetadata is not null)
            AddVariables(startInfo.Environment, _options.GetProcessMetadata());

        using var process = Process.Start(startInfo)!;
        // Both streams are read while the process runs, before the wait, so a full pipe buffer
        // cannot stall the process.
        var output = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var error = process.StandardError.ReadToEndAsync(cancellationToken);
        try
        {
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancelling the wait kills the process and its child processes before rethrowing, so
            // no terraform run outlives the cancelled call.
            process.Kill(true);
            throw;
        }

        ServiceLogger.Log(LoggerName.ADAPTER_SERVICE, $"terraform {command}: {(await output).Trim()}", LogLevel.Debug);
        if (process.ExitCode == 0)
            return true;
        ServiceLogger.Log(LoggerName.ADAPTER_SERVICE,
                          $"terraform {command} exited with {process.ExitCode}: {(await error).Trim()}", LogLevel.Error);
        return false;
    }

    /// <summary>
    /// Init and Plan get -input=false. Apply and Destroy also get -auto-approve, so they never wait
    /// for confirmation. Any other command gets only -no-color.
    /// </summary>
    private static IEnumerable<string> GetArguments(TerraformCommandEnum command) => command switch
    {
        TerraformCommandEnum.Init or TerraformCommandEnum.Plan => ["-input=false", "-no-color"],
        TerraformCommandEnum.Apply or TerraformCommandEnum.Destroy => ["-input=false", "-auto-approve", "-no-color"],
        _ => ["-no-color"]
    };

    private void AddVariables(IDictionary<string, string?> environment, EventBridgeTerraformProcessMetadata metadata)
    {
        environment["TF_VAR_region"] = metadata.Region;
        environment["TF_VAR_api_key_value"] = metadata.ApiValue;
        // Runs that use an IAM role set no key variables, matching the script, which declares
        // none.
        if (metadata.UseIamRole)
            return;
        environment["TF_VAR_access_key"] = metadata.AccessKey;
        // The stored secret key is base64 AES ciphertext and is decrypted here. A null or empty
        // key becomes an empty variable value and is not decrypted.
        environment["TF_VAR_secret_key"] = string.IsNullOrEmpty(metadata.SecretKey)
            ? string.Empty
            : _managedAesFactory.CreateManagedAes().DecryptUtf8FromBase64(metadata.SecretKey);
    }
}
