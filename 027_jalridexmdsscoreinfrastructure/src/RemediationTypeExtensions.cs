/*
 * Classifies remediation handling types and remediation types by pattern-matching their enum
 * values.
 */
namespace jalridex.mdss.core.infrastructure;

public static class RemediationTypeExtensions
{
    /// <summary>
    /// A null handling type returns false; otherwise the check defers to the non-nullable overload.
    /// </summary>
    public static bool IsTypeMoveOrCopy(this RemediationHandlingType? remediationHandlingType)
    {
        return remediationHandlingType.HasValue && remediationHandlingType.Value.IsTypeMoveOrCopy();
    }

    public static bool IsTypeMoveOrCopy(this RemediationHandlingType remediationHandlingType)
    {
        // Only Move and Copy match.
        return remediationHandlingType is RemediationHandlingType.Move or RemediationHandlingType.Copy;
    }

    /// <summary>
    /// True for the four original-file and sanitized-file remediation types; all other values
    /// return false.
    /// </summary>
    public static bool CanHaveMultipleRemediations(this RemediationType remediationType)
    {
        return remediationType.IsSanitizedTyped() || remediationType.IsOriginalFileRemediation();
    }

    public static bool IsOriginalFileRemediation(this RemediationType remediationType)
    {
        return remediationType is RemediationType.BlockedFileRemediation or RemediationType.AllowedFileRemediation;
    }

    public static bool IsSanitizedTyped(this RemediationType remediationType)
    {
        return remediationType is RemediationType.AllowedSanitizedFileRemediation or RemediationType.BlockedSanitizedFileRemediation;
    }
}
