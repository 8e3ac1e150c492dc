namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the result of a remediation action.
/// </summary>
public sealed class RemediationActionResult
{
    /// <summary>
    /// Gets or initializes the result of the remediation.
    /// </summary>
    public RemediationResult RemediationResult { get; init; }

    /// <summary>
    /// Gets or initializes the remediation error, if any.
    /// </summary>
    public RemediationError RemediationError { get; init; }
}
