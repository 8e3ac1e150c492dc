/*
 * Enumerates the actions a remediation can perform on a stored object, from tagging and moves to
 * sanitization steps, with aliases mapping other names onto the same values.
 */
namespace jalridex.mdss.core.infrastructure;
/// <summary>
/// Values are positional from 5 up to ScanFileVersions at 21, then explicit at 22 to 25, 100 to 102
/// and 200 upward, leaving 1 to 4 unnamed.
/// </summary>
public enum ObjectActionType
{
    Tagging,
    AllowedMoved = 5,
    BlockedMoved,
    BlockedDelete,
    AllowedSanitizedMoved,
    AllowedCopied,
    BlockedCopied,
    AllowedSanitizedCopied,
    AllowedSanitizedDeleted,
    AllowedDeleted,
    AllowedKept,
    BlockedKept,
    AllowedSanitizedKept,
    BlockedSanitizedCopied,
    BlockedSanitizedMoved,
    BlockedSanitizedDeleted,
    BlockedSanitizedKept,
    ScanFileVersions,
    /// <summary>
    /// The Discovered members are numbered out of declaration order: Moved 22, Copied 23, Kept 24,
    /// Delete 25.
    /// </summary>
    DiscoveredKept = 24,
    DiscoveredDelete = 25,
    DiscoveredMoved = 22,
    DiscoveredCopied = 23,

    /// <summary>
    /// Mark the original file for deletion so it can be removed later by CleanupOldIdentityFilesService.
    /// </summary>
    SoftDelete = 100,

    /// <summary>
    /// Mark the original parent file package for deletion so it can be removed later by CleanupOldIdentityFilesService.
    /// </summary>
    PackageDelete = 101,

    Copy = 102,
    Tag = Tagging,
    ScanFileVersion = ScanFileVersions,
    /// <summary>
    /// Aliases without a prefix map to blocked actions, for example Quarantine is BlockedMoved 6
    /// and Delete is BlockedDelete 7.
    /// </summary>
    AllowedQuarantine = AllowedMoved,
    AllowedCopy = AllowedCopied,
    AllowedDelete = AllowedDeleted,
    AllowedAcknowledge = AllowedKept,
    Quarantine = BlockedMoved,
    Delete = BlockedDelete,
    Acknowledge = BlockedKept,
    CdrQuarantine = AllowedSanitizedMoved,
    CdrCopy = AllowedSanitizedCopied,
    CdrDelete = AllowedSanitizedDeleted,
    CdrAcknowledge = AllowedSanitizedKept,
    CdrManualQuarantine = BlockedSanitizedMoved,
    CdrManualQuarantineCopy = BlockedSanitizedCopied,
    CdrManualDelete = BlockedSanitizedDeleted,
    CdrManualAcknowledge = BlockedSanitizedKept,
    DiscoveredMove = DiscoveredMoved,
    DiscoveredCopy = DiscoveredCopied,
    DiscoveredAcknowledge = DiscoveredKept,
    /// <summary>
    /// ConvertToPdf fixes 200, so the steps that follow run up to RemovePageRange at 213.
    /// </summary>
    ConvertToPdf = 200,
    RedactPdf,
    SanitizeXmlHtml,
    RemoveMacros,
    RemoveJavascript,
    ConvertImage,
    RemoveClosedRedaction,
    ConvertAudio,
    TruncateMedia,
    ConvertVideo,
    RemoveActiveContent,
    RemovePrintRights,
    RemoveEditRights,
    RemovePageRange,
}
