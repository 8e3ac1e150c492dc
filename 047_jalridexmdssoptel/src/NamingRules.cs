using System.Text.RegularExpressions;

namespace jalridex.mdss.optel;

internal static partial class NamingRules
{
    /// <summary>
    /// Keyed by the nameType argument of ValidateNameFormat, so every caller's key must appear
    /// here. An unknown key would throw KeyNotFoundException instead of the intended
    /// ArgumentException.
    /// </summary>
    private static readonly Dictionary<string, string> ValidationMessages = new()
    {
        { "ServiceName", "Service name must contain only letters, digits, dots, hyphens, and underscores." },
        { "SdkName", "OPTEL SDK name must contain only letters, digits, dots, hyphens, and underscores." },
        { "MeterName", "Meter name must contain only letters, digits, dots, hyphens, and underscores." },
        { "ActivitySourceName", "Activity source name must contain only letters, digits, dots, hyphens, and underscores." }
    };

    // Precompiled regex to match valid JALRIDEX service name format:
    // Allows only Unicode letters, numbers, dots (.), hyphens (-), and underscores (_).
    // Disallows spaces, emojis, symbols, and other special characters.
    [GeneratedRegex(@"^[\p{L}\p{Nd}\.\-_]+$")]
    private static partial Regex MatchServiceNameRegex();

    /// <summary>
    /// Validates that the service name is in the correct format:
    /// Only allows Unicode letters (any language/script), digits, dots (.), hyphens (-), and underscores (_).
    /// No spaces, emojis, or other special characters are allowed.
    /// If valid, returns the lowercased name.
    /// </summary>
    internal static string EnsureValidServiceNameFormat(string serviceName)
    {
        // An empty or whitespace name falls back to "UnknownService". That default is returned as
        // is, not lowercased.
        return ValidateNameFormat(
            serviceName, MdssDefaultTelemetryValues.DefaultServiceName, "ServiceName");
    }

    /// <summary>
    /// Validates that the OPTEL SDK name is in the correct format:
    /// Only allows Unicode letters (any language/script), digits, dots (.), hyphens (-), and underscores (_).
    /// No spaces, emojis, or other special characters are allowed.
    /// If valid, returns the lowercased name.
    /// </summary>
    internal static string EnsureValidSdkNameFormat(string productName)
    {
        // An empty or whitespace name falls back to "UnknownSDK", which keeps its mixed case.
        return ValidateNameFormat(
            productName, MdssDefaultTelemetryValues.DefaultSdkName, "SdkName");
    }

    /// <summary>
    /// Validates that the meter name follows OpenTelemetry and OTLP naming recommendations.
    /// Only allows Unicode letters, digits, dots (.), hyphens (-), and underscores (_).
    /// Returns the lowercased name if valid.
    /// </summary>
    internal static string EnsureValidMeterNameFormat(string meterName)
    {
        // An empty or whitespace name falls back to "DefaultMeter".
        return ValidateNameFormat(
            meterName, MdssDefaultTelemetryValues.DefaultMeterName, "MeterName");
    }

    /// <summary>
    /// Validates that the activity source name follows OpenTelemetry and OTLP naming recommendations.
    /// Only allows Unicode letters, digits, dots (.), hyphens (-), and underscores (_).
    /// Returns the lowercased name if valid.
    /// </summary>
    internal static string EnsureValidActivitySourceNameFormat(string activitySourceName)
    {
        // An empty or whitespace name falls back to "DefaultActivitySource".
        return ValidateNameFormat(
            activitySourceName, MdssDefaultTelemetryValues.DefaultActivitySourceName, "ActivitySourceName");
    }

    /// <summary>
    /// Validates that the name is in the correct format of MdssOptelManager:
    /// Only allows Unicode letters (any language/script), digits, dots (.), hyphens (-), and underscores (_).
    /// No spaces, emojis, or other special characters are allowed.
    /// Returns the default value if the name is empty, the lowercased name if valid; otherwise, throws.
    /// </summary>
    private static string ValidateNameFormat(string name, string defaultValue, string nameType)
    {
        // The empty check runs first and returns the default untouched. So the result is lowercase
        // only for names the caller actually supplies, and defaults keep their mixed case.
        if (string.IsNullOrWhiteSpace(name))
            return defaultValue;

        // Lowercasing happens before the regex check, so both the check and the result see the
        // same string. Invariant culture keeps the result the same on every machine. For example,
        // "My-Service.API" becomes "my-service.api".
        name = name.ToLowerInvariant();
        // A rejected name such as "my service" (with a space) throws. The lowercased input is
        // passed as the exception's second argument, so ParamName holds that value rather than a
        // parameter name.
        if (!IsValidName(name))
            throw new ArgumentException(ValidationMessages[nameType], name);

        return name;
    }

    /// <summary>
    /// Checks if the service name matches the allowed JALRIDEX format.
    /// </summary>
    private static bool IsValidName(string name)
    {
        // \p{Nd} accepts decimal digits from any script, not only 0-9. The + quantifier needs at
        // least one character, but the empty case never gets here.
        return MatchServiceNameRegex().IsMatch(name);
    }
}
