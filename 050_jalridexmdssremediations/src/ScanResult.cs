/*
 * Maps scan-instance results to the display text returned by ConvertToString, through a static
 * dictionary built once when the class is first used. The nested ResultI enum, whose explicit
 * values 0 to 2 fix its numeric form, is a separate type from the ScanInstanceResultI keys and
 * plays no part in the lookup.
 */
using System.Collections.Generic;
using jalridex.mdcs.common;


namespace jalridex.mdss.remediations;

/// <summary>
/// Specifies possible scan results.
/// </summary>
public static class ScanResult
{
    /// <summary>
    /// Specifies final scan results.
    /// </summary>
    public enum ResultI
    {
        /// <summary>Specifies allowed scan result</summary>
        Allowed = 0,

        /// <summary>Specifies blocked scan result</summary>
        Blocked = 1,

        /// <summary>Specifies processing</summary>
        Processing = 2
    }

    /// <summary>
    /// The collection initializer calls Add for each pair. A duplicated key would therefore throw
    /// while the type initializes, and every later use of ScanResult would fail with
    /// TypeInitializationException. Error maps to "Failed. Unable to scan" while Failed maps to
    /// plain "Failed", so the two stay distinguishable in the returned text.
    /// </summary>
    private static readonly Dictionary<ScanInstanceResultI, string> ScanResultsLookUp = new()
    {
        { ScanInstanceResultI.NoThreat, "No Threat Detected" },
        { ScanInstanceResultI.Infected, "Infected" },
        { ScanInstanceResultI.Suspicious, "Suspicious" },
        { ScanInstanceResultI.Failed, "Failed" },
        { ScanInstanceResultI.Allowlisted, "Allowlisted" },
        { ScanInstanceResultI.Blocklisted, "Blocklisted" },
        { ScanInstanceResultI.ExceededArchiveDepth, "Exceeded Archive Depth" },
        { ScanInstanceResultI.NotScanned, "Not Scanned" },
        { ScanInstanceResultI.EncryptedArchive, "Encrypted Archive" },
        { ScanInstanceResultI.ExceededArchiveSize, "Exceeded Archive Size" },
        { ScanInstanceResultI.ExceededArchiveFileNumber, "Exceeded Archive File Number" },
        { ScanInstanceResultI.PasswordProtectedDocument, "Password Protected Document" },
        { ScanInstanceResultI.ExceededArchiveTimeout, "Exceeded Archive Timeout" },
        { ScanInstanceResultI.Mismatch, "Mismatch" },
        { ScanInstanceResultI.PotentiallyVulnerableFile, "Potentially Vulnerable File" },
        { ScanInstanceResultI.Cancelled, "Cancelled" },
        { ScanInstanceResultI.SensitiveDataFound, "Sensitive Data Found" },
        { ScanInstanceResultI.YaraRuleMatched, "Yara Rule Matched" },
        { ScanInstanceResultI.PotentiallyUnwanted, "Potentially Unwanted" },
        { ScanInstanceResultI.UnsupportedFileType, "Unsupported File Type" },
        { ScanInstanceResultI.ExtractionFailed, "Extraction Failed" },
        { ScanInstanceResultI.ScanFailed, "Scan Failed" },
        { ScanInstanceResultI.SuspiciousVerdictBySandbox, "Suspicious Verdict by Sandbox" },
        { ScanInstanceResultI.LikelyMaliciousVerdictBySandbox, "Likely Malicious Verdict by Sandbox" },
        { ScanInstanceResultI.MaliciousVerdictBySandbox, "Malicious Verdict by Sandbox" },
        { ScanInstanceResultI.BlockedVerdictBySandbox, "Blocked Verdict by Sandbox" },
        { ScanInstanceResultI.BlockedVerdictByDeepCdr, "Blocked Verdict by Deep CDR" },
        { ScanInstanceResultI.GlobalTimeoutExceeded, "Global Timeout Exceeded" },
        { ScanInstanceResultI.VulnerableVerdictBySBOM, "Vulnerable Verdict by SBOM" },
        { ScanInstanceResultI.NonVulnerableVerdictBySBOM, "Non-Vulnerable Verdict by SBOM" },
        { ScanInstanceResultI.BlockedVerdictBySBOM, "Blocked Verdict by SBOM" },
        { ScanInstanceResultI.BlockedByPostAction, "Blocked by Post Action" },
        { ScanInstanceResultI.KnownBad, "Known Bad" },
        { ScanInstanceResultI.KnownGood, "Known Good" },
        { ScanInstanceResultI.Unknown, "Unknown" },
        { ScanInstanceResultI.AllowedVerdictByCoo, "Allowed Verdict by COO" },
        { ScanInstanceResultI.BlockedVerdictByCoo, "Blocked Verdict by COO" },
        { ScanInstanceResultI.UnknownVerdictByCoo, "Unknown Verdict by COO" },
        { ScanInstanceResultI.InProgress, "In Progress" },
        { ScanInstanceResultI.SkipProcessingFastSymlink, "Skip Processing Fast Symlink" },
        { ScanInstanceResultI.Error, "Failed. Unable to scan" },
    };

    /// <summary>
    /// Converts a scan result to its string representation.
    /// </summary>
    /// <param name="scanInstanceResultI">The scan result to convert.</param>
    /// <returns>A string corresponding to the scan result.</returns>
    public static string ConvertToString(ScanInstanceResultI scanInstanceResultI)
    {
        // The indexer throws KeyNotFoundException for any value without an entry, such as an enum
        // member not listed above or an integer cast to the enum that no entry covers. Each member
        // that must convert therefore needs a line in the dictionary. The dictionary is never
        // modified after initialization, so concurrent calls only read it.
        return ScanResultsLookUp[scanInstanceResultI];
    }
}
