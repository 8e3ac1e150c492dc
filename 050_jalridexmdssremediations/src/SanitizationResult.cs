using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the result of a sanitization process.
/// </summary>
public sealed class SanitizationResult
{
    /// <summary>
    /// Gets or initializes the result of the remediation.
    /// </summary>
    public RemediationResult RemediationResult { get; init; }

    /// <summary>
    /// Gets or initializes the exception that occurred during the sanitization process.
    /// </summary>
    public Exception? Exception { get; init; }
}
