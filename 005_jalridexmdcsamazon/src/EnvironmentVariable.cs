using jalridex.mdcs.common;

namespace jalridex.mdcs.amazon;

/// <summary>
/// EnvironmentVariable class encapsulates environment variables used in the application.
/// </summary>
internal static class EnvironmentVariable
{
    /// <summary>
    /// AWS SDK Internal Log name
    /// </summary>
    private const string EnableAwsSdkInternalLoggingEnvName = "ENABLE_AWS_SDK_LOGGING";

    /// <summary>
    /// Identifier which can be used to get effeciency of AWS client
    /// </summary>
    private const string MdssLogIdentifierEnvName = "MDSS_LOG_IDENTIFIER";

    /// <summary>
    /// Determines whether AWS SDK internal logging is enabled based on an environment variable.
    /// </summary>
    /// <returns>True if AWS SDK internal logging is enabled, otherwise false.</returns>
    internal static bool EnableAwsSdkInternalLogging { get; } = GetEnableAwsSdkInternalLogging();
    
    /// <summary>
    ///  Gets the identifier used for logging purposes, obtained from an environment variable.
    /// </summary>
    /// <returns>The log identifier if available; otherwise, null.</returns>
    internal static string MdssLogIdentifier { get; } = GetMdssLogIdentifier();

    /// <summary>
    /// Retrieves the log identifier from the environment variables.
    /// </summary>
    /// <returns>The log identifier string if available; otherwise, null.</returns>
    private static string GetMdssLogIdentifier()
    {
        // Read once, when the static property is first initialised, so a later change to the
        // variable has no effect in a running process.
        return Environment.GetEnvironmentVariable(MdssLogIdentifierEnvName);
    }

    /// <summary>
    /// Retrieves the enable client side logging.
    /// </summary>
    /// <returns>The value of enable client side logging variable from environment variable.</returns>
    private static bool GetEnableAwsSdkInternalLogging()
    {
        // Read once at type initialisation; changing the variable afterwards does not toggle SDK
        // logging until the process restarts.
        var enableAwsSdkInternalLogging = Environment.GetEnvironmentVariable(EnableAwsSdkInternalLoggingEnvName);
        // Unset, empty or whitespace counts as false without calling ParseToBool, so only a
        // present value is parsed.
        return !string.IsNullOrWhiteSpace(enableAwsSdkInternalLogging)
               && enableAwsSdkInternalLogging.ParseToBool(EnableAwsSdkInternalLoggingEnvName);
    }
}
