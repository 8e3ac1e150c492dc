/*
 * Runs terraform for a script in a working directory, initialization before any other command, as
 * terraform requires. Each call reports success as a bool.
 */
namespace jalridex.mdcs.terraform;

public interface ITerraformScriptRunnerService
{
    Task<bool> ExecuteTerraformInitialization(string workingDirectory, TerraformScript terraformScript,
                                              CancellationToken cancellationToken = default);

    Task<bool> ExecuteTerraformCommand(string workingDirectory, TerraformCommandEnum command,
                                       TerraformScript terraformScript, CancellationToken cancellationToken = default);
}
