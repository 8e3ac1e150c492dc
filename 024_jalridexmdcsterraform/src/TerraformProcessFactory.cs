/*
 * Resolves the terraform executable path once, and hands it with the shared AES factory to every
 * TerraformProcess it creates.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.terraform;

/// <summary>
/// Creates terraform runs. The executable is the given path, else TERRAFORM_PATH, else "terraform"
/// found on PATH.
/// </summary>
public sealed class TerraformProcessFactory : ITerraformProcessFactory
{
    public const string TerraformPathVariable = "TERRAFORM_PATH";

    private readonly IManagedAesFactory _managedAesFactory;
    private readonly string _terraformPath;

    public TerraformProcessFactory(IManagedAesFactory managedAesFactory, string? terraformPath = null)
    {
        _managedAesFactory = managedAesFactory ?? throw new ArgumentNullException(nameof(managedAesFactory));
        // ??= replaces only null. An explicit empty path therefore skips TERRAFORM_PATH and, being
        // blank, falls back to "terraform".
        terraformPath ??= Environment.GetEnvironmentVariable(TerraformPathVariable);
        _terraformPath = string.IsNullOrWhiteSpace(terraformPath) ? "terraform" : terraformPath;
    }

    /// <summary>
    /// Null options are rejected here, before any process object exists.
    /// </summary>
    public ITerraformProcess CreateProcessInfo(TerraformProcessOptions options)
        => new TerraformProcess(_terraformPath, options ?? throw new ArgumentNullException(nameof(options)),
                                _managedAesFactory);
}
