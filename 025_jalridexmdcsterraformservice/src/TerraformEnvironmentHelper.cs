/*
 * Manages per-storage terraform working directories on disk: creating and deleting them, and
 * writing or reading the script and state files inside. Failures of the directory operations are
 * logged and reported through the return value rather than thrown.
 */
using jalridex.mdcs.common;

namespace jalridex.mdcs.terraform.service;

/// <summary>
/// One working directory per storage under TERRAFORM_WORKING_DIRECTORY (else the temp folder),
/// holding the storage's script (main.tf) and terraform.tfstate.
/// </summary>
internal static class TerraformEnvironmentHelper
{
    private const string WorkingDirectoryVariable = "TERRAFORM_WORKING_DIRECTORY";
    private const string ScriptFileName = "main.tf";
    private const string StateFileName = "terraform.tfstate";

    /// <summary>
    /// Returns the full path of the storage's directory, creating it if needed and reusing it if it
    /// already exists. Returns an empty string when the directory cannot be created, so callers
    /// check the result before writing.
    /// </summary>
    public static string GetWorkingDirectory(string storageId)
    {
        try
        {
            var root = Environment.GetEnvironmentVariable(WorkingDirectoryVariable);
            if (string.IsNullOrWhiteSpace(root))
                root = Path.Combine(Path.GetTempPath(), "mdss-terraform");
            // Path.GetFileName keeps only the last segment of storageId, so the folder sits
            // directly under root. For example, "abc" and "x/abc" both give root/eventbridge_abc.
            return Directory.CreateDirectory(Path.Combine(root, "eventbridge_" + Path.GetFileName(storageId))).FullName;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
        {
            ServiceLogger.LogException(LoggerName.EventBridgeTerraformTask, "Terraform working directory cannot be created", e, LogLevel.Error);
            return string.Empty;
        }
    }

    public static bool DeleteWorkingDirectory(string workingDirectory)
    {
        try
        {
            // Deletes recursively, including main.tf and the state file. A missing directory
            // raises DirectoryNotFoundException, which is an IOException, so that case also
            // returns false.
            Directory.Delete(workingDirectory, true);
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            ServiceLogger.LogException(LoggerName.EventBridgeTerraformTask, "Terraform working directory cannot be removed", e, LogLevel.Error);
            return false;
        }
    }

    public static Task WriteTerraformScriptToFile(string storageId, string workingDirectory, byte[] content, CancellationToken cancellationToken) =>
        File.WriteAllBytesAsync(Path.Combine(workingDirectory, ScriptFileName), content, cancellationToken);

    /// <summary>
    /// A state file with null content is written as an empty file.
    /// </summary>
    public static Task WriteTerraformStateToFile(string workingDirectory, BinaryFile stateFile, CancellationToken cancellationToken) =>
        File.WriteAllBytesAsync(Path.Combine(workingDirectory, StateFileName), stateFile.Content ?? [], cancellationToken);

    public static async Task<byte[]> ReadTerraformStateFile(string workingDirectory, CancellationToken cancellationToken)
    {
        var path = Path.Combine(workingDirectory, StateFileName);
        // Returns null when the directory holds no state file.
        return File.Exists(path) ? await File.ReadAllBytesAsync(path, cancellationToken).ConfigureAwait(false) : null;
    }
}
