using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the result of a triggered action.
/// </summary>
public sealed class TriggeredActionResult
{
    /// <summary>
    /// Gets or initializes the result of the remediation.
    /// </summary>
    public RemediationResult RemediationResult { get; init; }

    /// <summary>
    /// Gets or initializes the exception that occurred during the action.
    /// </summary>
    public Exception? Exception { get; init; }
}
