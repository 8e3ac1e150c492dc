using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Provides functionality to convert <see cref="RemediationResult"/> to <see cref="PreProcessRemediationResult"/>.
/// </summary>
public static class PreProcessRemediationResultConverter
{
    /// <summary>
    /// Converts a pre-process remediation result to its string representation.
    /// </summary>
    /// <param name="preProcessRemediationResult">The pre-process remediation result to convert.</param>
    /// <returns>A <see cref="PreProcessRemediationResult"/> corresponding to the pre-process remediation result.</returns>
    public static PreProcessRemediationResult Convert(RemediationResult preProcessRemediationResult)
    {
        // Any value other than Success, Error or Cancelled throws, so a new RemediationResult
        // member must be mapped here before it is passed in.
        return preProcessRemediationResult switch
        {
            RemediationResult.Success => PreProcessRemediationResult.Success,
            RemediationResult.Error => PreProcessRemediationResult.Error,
            RemediationResult.Cancelled => PreProcessRemediationResult.Cancelled,
            _ => throw new ArgumentOutOfRangeException(nameof(preProcessRemediationResult))
        };
    }
}
