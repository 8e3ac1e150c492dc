/*
 * Remediation kinds with explicit values 0 through 7, so their numbers stay the same if members
 * are reordered.
 */
namespace jalridex.mdss.discovery;

public enum RemediationTypeMessage
{
    FileTagging = 0,
    DeepCdr = 1,
    BlockedFileRemediation = 2,
    AllowedSanitizedFileRemediation = 3,
    AllowedFileRemediation = 4,
    BlockedSanitizedFileRemediation = 5,
    DeleteEmptyFoldersRemediation = 6,
    ScanFileVersions = 7
}
