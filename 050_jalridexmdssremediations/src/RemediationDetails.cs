using System;

namespace jalridex.mdss.remediations;

/// <summary>
/// Represents the details of a remediation action.
/// </summary>
[Serializable]
public sealed class RemediationDetails
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RemediationDetails"/> class.
    /// </summary>
    /// <param name="date">The date of the remediation action.</param>
    /// <param name="path">The path associated with the remediation action.</param>
    /// <param name="remediation">The type of remediation applied.</param>
    public RemediationDetails(DateTime date, string path, IdentityActionRemediationType remediation)
    {
        // Values are stored unchecked; the date keeps whatever kind, local or UTC, the caller
        // used.
        Date = date;
        Path = path;
        Remediation = remediation;
    }

    /// <summary>
    /// Gets or sets the date of the remediation action.
    /// </summary>
    public DateTime Date { get; set; }

    /// <summary>
    /// Gets or sets the path associated with the remediation action.
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// Gets or sets the type of remediation applied.
    /// </summary>
    public IdentityActionRemediationType Remediation { get; set; }
}
