using System.Text.RegularExpressions;

namespace jalridex.mdss.optel;

internal static partial class VersionFormatValidator
{
    // Precompiled regex for semantic versioning: a(.b(.c(.d)))
    [GeneratedRegex(@"^\d+(\.\d+){0,3}$")]
    private static partial Regex VersionFormatRegex();

    /// <summary>
    /// Validates that the version string is in the correct format.
    /// If valid, returns the version; if empty, returns the default version; otherwise throws.
    /// </summary>
    internal static string EnsureValidVersionFormat(string version)
    {
        // Null, empty or whitespace input yields "1.0.0" rather than throwing.
        if (string.IsNullOrWhiteSpace(version))
            return MdssDefaultTelemetryValues.DefaultVersion;

        if (!IsValidVersion(version))
            throw new ArgumentException("Invalid version format. Expected format is a.b?.c?.d? (e.g., 1/1.0/1.0.0/1.0.0.0).", nameof(version));

        // A valid version is returned exactly as given, with no normalisation such as padding "1"
        // to "1.0.0".
        return version;
    }

    /// <summary>
    /// Checks if the version string matches the semantic versioning format (1 to 4 numeric parts).
    /// Allowed formats include: 1, 1.0, 1.0.0, or 1.0.0.0
    /// </summary>
    private static bool IsValidVersion(string version)
    {
        return VersionFormatRegex().IsMatch(version);
    }
}
