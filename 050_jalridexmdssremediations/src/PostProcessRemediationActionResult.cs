using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the result of a post-process remediation action.
/// </summary>
[Serializable]
public sealed class PostProcessRemediationActionResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PostProcessRemediationActionResult"/> class.
    /// </summary>
    /// <param name="remediationError">The remediation error, if any.</param>
    /// <param name="result">The result of the post-process remediation.</param>
    public PostProcessRemediationActionResult(RemediationError remediationError, PostProcessRemediationResult result)
    {
        // The error and result are stored as given; nothing ties them together, so callers decide
        // what a success with an error means.
        RemediationError = remediationError;
        Result = result;
    }

    /// <summary>
    /// Gets or sets the remediation error, if any.
    /// </summary>
    public RemediationError RemediationError { get; set; }

    /// <summary>
    /// Gets or sets the result of the post-process remediation.
    /// </summary>
    public PostProcessRemediationResult Result { get; set; }
}
