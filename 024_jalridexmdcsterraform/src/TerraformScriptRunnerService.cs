/*
 * Runs Terraform command-line steps for a stored script by asking the process factory for a
 * process per command and awaiting its result. Initialization runs init and then validate in the
 * given working directory and stops at the first failure. Other commands run singly and also
 * receive the script's metadata. Each failure is logged and returned as false rather than thrown,
 * so callers must check the returned flag.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.terraform;

public sealed class TerraformScriptRunnerService : ITerraformScriptRunnerService
{
    private readonly ITerraformProcessFactory _terraformProcessFactory;

    public TerraformScriptRunnerService(ITerraformProcessFactory terraformProcessFactory)
    {
        _terraformProcessFactory = terraformProcessFactory ??
            throw new ArgumentNullException(nameof(terraformProcessFactory));
    }

    /// <summary>
    /// Returns false at the first failing step. Only the script's process type is used here.
    /// </summary>
    public async Task<bool> ExecuteTerraformInitialization(
        string workingDirectory,
        TerraformScript terraformScript,
        CancellationToken cancellationToken = default)
    {
        // Cancellation is checked only here, before any process starts; after that the token is
        // passed to each Run call.
        cancellationToken.ThrowIfCancellationRequested();
        var initStatus = await _terraformProcessFactory.CreateProcessInfo(
                                                       new TerraformProcessOptions
                                                       {
                                                           TerraformProcessType = terraformScript.Type,
                                                           TerraformCommandEnum = TerraformCommandEnum
                                                               .Init,
                                                           WorkingDirectory = workingDirectory
                                                       })
                                                   .Run(cancellationToken)
                                                   .ConfigureAwait(false);
        // Validate is skipped when init fails, because Terraform validation needs the working
        // directory that init prepares.
        if (initStatus is false)
        {
            ServiceLogger.Log(LoggerName.ADAPTER_SERVICE,
                              "An error has occurred during applying \"terraform init \".",
                              LogLevel.ERROR);
            return false;
        }

        // Unlike ExecuteTerraformCommand, the init and validate options carry no ProcessMetadata.
        var validationStatus = await _terraformProcessFactory.CreateProcessInfo(
                                                                 new TerraformProcessOptions
                                                                 {
                                                                     TerraformProcessType = terraformScript.Type,
                                                                     TerraformCommandEnum = TerraformCommandEnum
                                                                         .Validate,
                                                                     WorkingDirectory = workingDirectory
                                                                 })
                                                             .Run(cancellationToken)
                                                             .ConfigureAwait(false);
        if (validationStatus is false)
        {
            ServiceLogger.Log(LoggerName.ADAPTER_SERVICE,
                              "An error has occurred during applying \"terraform validate \".",
                              LogLevel.ERROR);
            return false;
        }

        return true;
    }

    public async Task<bool> ExecuteTerraformCommand(string workingDirectory,
                                                    TerraformCommandEnum command,
                                                    TerraformScript terraformScript,
                                                    CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The script's metadata goes into the options here, so the factory receives per-script
        // settings that init and validate do not get.
        var status = await _terraformProcessFactory.CreateProcessInfo(
                                                       new TerraformProcessOptions
                                                       {
                                                           TerraformProcessType =
                                                               terraformScript.Type,
                                                           TerraformCommandEnum = command,
                                                           WorkingDirectory = workingDirectory,
                                                           ProcessMetadata = terraformScript
                                                               .Metadata
                                                       })
                                                   .Run(cancellationToken)
                                                   .ConfigureAwait(false);
        if (status is false)
        {
            ServiceLogger.Log(LoggerName.ADAPTER_SERVICE,
                              $"An error has occurred during applying \"terraform {command.ToString().ToLower()} \".",
                              LogLevel.WARN);
            return false;
        }

        // Success is logged at the same WARN level as failure, so only the message text tells them
        // apart.
        ServiceLogger.Log(LoggerName.ADAPTER_SERVICE, "Terraform script was applied",
                          LogLevel.WARN);
        return true;
    }
}
