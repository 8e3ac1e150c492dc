using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the result of a pre-process remediation action.
/// </summary>
[Serializable]
public sealed class PreProcessRemediationActionResult
{
    /// <summary>
    /// Initializes a new instance of the <see cref="PreProcessRemediationActionResult"/> class.
    /// </summary>
    /// <param name="remediationError">The remediation error, if any.</param>
    /// <param name="result">The result of the pre-process remediation.</param>
    public PreProcessRemediationActionResult(RemediationError remediationError, PreProcessRemediationResult result)
    {
        // The error and result are stored independently; nothing here keeps them consistent with
        // each other.
        RemediationError = remediationError;
        Result = result;
    }

    /// <summary>
    /// Gets or sets the remediation error, if any.
    /// </summary>
    public RemediationError RemediationError { get; set; }

    /// <summary>
    /// Gets or sets the result of the pre-process remediation.
    /// </summary>
    public PreProcessRemediationResult Result { get; set; }

    /// <summary>
    /// Gets or sets the metadata to be written in the metadata file.
    /// </summary>
    public string? TagMetadata { get; set; }
}
