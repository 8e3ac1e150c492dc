/*
 * Checks a license in one of two ways depending on the operating system. On Windows, it parses the
 * first YAML document of the license into a string map. It accepts the license if the map's
 * "deployment" entry equals a deployment ID derived from one of LicenseServiceUtil.ProductIds
 * through the library wrapper made by the factory. On other systems, it writes the license to
 * ./license.yaml and runs the mdklicense tool through /bin/bash. The license is accepted when the
 * tool's output contains the valid-signature text, and deployment IDs are produced by the tool's
 * "generate" command. Any tool failure becomes an empty string, which callers read as no ID or an
 * invalid signature.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using jalridex.mdcs.common;
using Serilog;
using YamlDotNet.Serialization;

namespace jalridex.mdcs.license.service;

/// <summary>
/// A license wrapper class adapted for Linux and Windows.
/// </summary>
internal sealed class LicenseWrapper : ILicenseWrapper
{
    /// <summary>
    /// The mdk Linux tool name which checks for licenses.
    /// </summary>
    private const string MdkLicenseToolName = "mdklicense";

    /// <summary>
    /// The response text received in case of success when verifying license signature via the MDK license tool.
    /// </summary>
    private const string SignatureValidOutput = "Signature: valid";

    /// <summary>
    /// The license wrapper factory.
    /// </summary>
    private readonly ILicenseWrapperFactory _licenseWrapperFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="LicenseWrapper"/> class.
    /// </summary>
    /// <param name="licenseWrapperFactory">The license wrapper factory.</param>
    public LicenseWrapper(ILicenseWrapperFactory licenseWrapperFactory)
    {
        // A missing factory fails at construction, not later when the first deployment ID is
        // requested on Windows.
        _licenseWrapperFactory = licenseWrapperFactory ?? throw new ArgumentNullException(nameof(licenseWrapperFactory));
    }

    /// <summary>
    /// Gets possible deployment IDs. 
    /// </summary>
    public IEnumerable<string> GetPossibleDeploymentIds()
    {
        // Compile possible deployment identifiers
        return LicenseServiceUtil.ProductIds
            .Select(GetDeploymentId)
            .Where(e => !e.IsNullOrWhiteSpace());
    }

    /// <inheritdoc />
    public async Task<bool> IsSignatureValid(string licenseContent, CancellationToken cancellationToken)
    {
        // Cancellation is checked once up front; after this only the file write observes the
        // token, and the tool run does not.
        cancellationToken.ThrowIfCancellationRequested();

        // The platform is re-queried on every call rather than cached, and GetDeploymentId makes
        // the same choice per product.
        if (IsRuntimeWindows())
        {
            // Parse the license
            var licenseMap = ParseYaml(licenseContent);

            // Validate against the possible deployment ids
            return GetPossibleDeploymentIds().Any(possibleDeploymentId => ValidateLicenseMap(licenseMap, possibleDeploymentId));
        }
        else
        {
            // Under Linux we need the file saved in a local file
            await using (var fs = File.Create("./license.yaml"))
            {
                // File.Create truncates any earlier license.yaml, and the using block closes the
                // stream before ValidateSignature runs, so the tool reads only this complete
                // content.
                await fs.WriteAsync(Encoding.UTF8.GetBytes(licenseContent), cancellationToken).ConfigureAwait(false);
            }

            // Validate the signature
            return ValidateSignature();
        }
    }


    /// <summary>
    /// Parses the given licenseContent and gets a <see cref="Dictionary{TKey, TValue}"/>. Note that only the first YAML document is parsed, i.e. till the first occurence of "...".
    /// </summary>
    /// <param name="licenseContent">license content YAML as string.</param>
    /// <returns>A <see cref="Dictionary{TKey, TValue}"/> containing license content information.</returns>
    public Dictionary<string, string> ParseYaml(string licenseContent)
    {
        // NOTE: the id string in the license as it comes from the webhook only contains the first YAML document, i.e. till the first occurence of "..."
        var sanitizedLicenseContent = licenseContent.Split("...")[0];

        // The split happens at every "..." occurrence, even inside a value, so "deployment:
        // x\n...\nsig: y" keeps only "deployment: x\n".
        var deserializer = new Deserializer();
        // Every value must deserialize as a string; if the deserializer yields null,
        // ValidateLicenseMap falls through to false.
        return deserializer.Deserialize<Dictionary<string, string>>(new StringReader(sanitizedLicenseContent));
    }

    /// <summary>
    /// Validates that the license map received is valid by checking the deployment id in the received license is the same as the one received.
    /// </summary>
    /// <param name="licenseMap">The license map received.</param>
    /// <param name="deploymentId">The deployment id.</param>
    /// <returns>True if valid, false otherwise.</returns>
    private static bool ValidateLicenseMap(IReadOnlyDictionary<string, string>? licenseMap, string deploymentId)
    {
        // An empty map gets its own log message; a null map skips this branch and fails at the
        // deployment check below.
        if (licenseMap != null && licenseMap.Count == 0)
        {
            Log.Error("An exception occurred while activating product - invalid license content");
            return false;
        }


        // string.Equals here is an exact ordinal comparison, so "ABC" and "abc" do not match, and
        // a missing key also falls through to false.
        if (licenseMap != null && licenseMap.ContainsKey("deployment") && licenseMap["deployment"].Equals(deploymentId))
        {
            return true;
        }

        Log.Error("An exception occurred while activating product - invalid deployment id in license");
        return false;
    }

    /// <summary>
    /// Validates the signature of the license by running the MDK linux tool.
    /// </summary>
    /// <returns>True if the signature is valid, false otherwise.</returns>
    private static bool ValidateSignature()
    {
        // We expect output such as 'Signature: valid'
        var checkSignatureResult = RunMdkLicenseTool("-c \"./mdklicense signature ./license.yaml\"");

        // Empty output also covers every failure inside RunMdkLicenseTool, since that method
        // returns an empty string on error or timeout.
        if (checkSignatureResult.IsNullOrWhiteSpace())
        {
            Log.Error("No output received from {MdkLicenseToolName}", MdkLicenseToolName);
            return false;
        }

        // This is a case-insensitive substring match, so any output line containing the text is
        // accepted.
        if (checkSignatureResult.Contains(SignatureValidOutput, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        else
        {
            Log.Error("Error output received from {MdkLicenseToolName}:", MdkLicenseToolName + Environment.NewLine + checkSignatureResult);
            return false;
        }
    }

    /// <summary>
    /// On Windows, a new library wrapper is created for each product ID. Elsewhere, the product ID
    /// is passed to bash as positional parameter $1, after $0 is set to the tool name, and quoted
    /// so it reaches the tool as one argument. An empty result is filtered out by
    /// GetPossibleDeploymentIds.
    /// </summary>
    private string GetDeploymentId(string productId)
    {
        if (IsRuntimeWindows())
        {
            var licenseWrapper = _licenseWrapperFactory.CreateLicenseWrapper();
            return licenseWrapper.GetDeploymentId(productId);
        }

        // Create an instance of Process
        return RunMdkLicenseTool($"-c \"./{MdkLicenseToolName} generate \\\"$1\\\"\" {MdkLicenseToolName} \"{productId}\"");
    }

    /// <summary>
    /// Runs an bash command to invoke the MDK license tool via the bash interpreter at /bin/bash.
    /// </summary>
    /// <param name="command">The command to pass to bash interpreterEx: s -c "./mdklicense generate e78d8c31-1309-411a-a337-09a40d478bf8".</param>
    /// <returns>The result of the execution</returns>
    private static string RunMdkLicenseTool(string command)
    {
        try
        {
            using (Process mdkLicenseProcess = new Process())
            {
                // The relative ./mdklicense path in the command resolves against the service's
                // working directory, the same place license.yaml is written.
                mdkLicenseProcess.StartInfo.FileName = "/bin/bash";
                mdkLicenseProcess.StartInfo.Arguments = command;
                mdkLicenseProcess.StartInfo.UseShellExecute = false;
                mdkLicenseProcess.StartInfo.RedirectStandardOutput = true;
                mdkLicenseProcess.StartInfo.CreateNoWindow = true;

                mdkLicenseProcess.Start();

                // The wait is limited to 10000 ms; on timeout only an error is logged and the
                // method returns an empty string.
                if (mdkLicenseProcess.WaitForExit(10000))
                {
                    // The thrown exception is caught below, so a nonzero exit looks the same to
                    // callers as a timeout.
                    if (mdkLicenseProcess.ExitCode != 0)
                    {
                        throw new SystemException($"Unexpected exit code: {mdkLicenseProcess.ExitCode}");
                    }

                    using (StreamReader reader = mdkLicenseProcess.StandardOutput)
                    {
                        string result = reader.ReadToEnd();
                        // Trimming removes the trailing newline, so a generated deployment ID can
                        // match the license's "deployment" value exactly.
                        return result.Trim();
                    }
                }
                else
                {
                    Log.Error("Execution of {MdkLicenseToolName} did not complete in time", MdkLicenseToolName);
                }
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Unable to execute {MdkLicenseToolName}", MdkLicenseToolName);
        }

        // An empty string is the single failure value shared by timeout, nonzero exit and
        // exceptions.
        return string.Empty;
    }

    private static bool IsRuntimeWindows()
    {
        return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
    }
}

/// <summary>
/// A license wrapper class adapted for Windows.
/// </summary>
internal sealed partial class WindowsLicenseWrapper : ILicenseWrapperLibrary
{
    /// <inheritdoc />
    public WindowsLicenseWrapper(object wrapper)
    {
    }
}

/// <summary>
/// A license wrapper factory class adapted for Windows.
/// </summary>
internal sealed class LicenseWrapperFactory : ILicenseWrapperFactory
{
    /// <inheritdoc />
    public ILicenseWrapperLibrary CreateLicenseWrapper()
    {
        // The factory always returns a WindowsLicenseWrapper built with a null argument, which its
        // constructor does not use.
        return new WindowsLicenseWrapper(null);
    }
}
