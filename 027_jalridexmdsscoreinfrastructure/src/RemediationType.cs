/*
 * Lists the kinds of remediation a policy can apply, with many aliases so differently spelled
 * inputs parse to one value. Values 0 to 8 come from member order, 9 to 13 continue from an
 * explicit 9, and 100 to 121 form a separate block.
 */
namespace jalridex.mdss.core.infrastructure;

/// <summary>
/// What to do ith files based on policy:
/// <list type="bullet">
/// <item><see cref="FileTagging"/></item>
/// <item><see cref="DeepCdr"/></item>
/// <item><see cref="BlockedFileRemediation"/></item>
/// <item><see cref="AllowedSanitizedFileRemediation"/></item>
/// <item><see cref="AllowedFileRemediation"/></item>
/// <item><see cref="BlockedSanitizedFileRemediation"/></item>
/// <item><see cref="DeleteEmptyFoldersRemediation"/></item>
/// <item><see cref="ScanFileVersions"/></item>
/// </list>
/// </summary>
public enum RemediationType
{
    /// <summary>
    /// These nine take 0 to 8 from their position; inserting one before DiscoveredFileRemediation
    /// would push it to 9 and collide with Manual.
    /// </summary>
    FileTagging,
    DeepCdr,
    BlockedFileRemediation,
    AllowedSanitizedFileRemediation,
    AllowedFileRemediation,
    BlockedSanitizedFileRemediation,
    DeleteEmptyFoldersRemediation,
    ScanFileVersions,
    DiscoveredFileRemediation,
    DeleteEmptyFolder = DeleteEmptyFoldersRemediation,
    Tagging = FileTagging,
    Tag = FileTagging,
    Blocked = BlockedFileRemediation,
    Block = BlockedFileRemediation,
    Allowed = AllowedFileRemediation,
    Allow = AllowedFileRemediation,
    Discovered = DiscoveredFileRemediation,
    DiscoveryHandle = DiscoveredFileRemediation,
    CopyMoveOnly = DiscoveredFileRemediation,
    FileVersion = ScanFileVersions,
    Sanitize = DeepCdr,
    Sanitized = DeepCdr,
    AntiMalware = DeepCdr,
    /// <summary>
    /// Manual is 9, so NoPostAction, MetaAv, CleanUpRetentionPeriodExpiredObjects and
    /// AllowAfterScanFileVersions are 10 to 13.
    /// </summary>
    Manual = 9,
    NoPostAction,
    MetaAv,
    CleanUpRetentionPeriodExpiredObjects,
    AllowAfterScanFileVersions,
    // Names the workflow manager (061) uses.
    DeepCDR = DeepCdr, BlockedSanitized = BlockedSanitizedFileRemediation, CleanupEmptyFolders = DeleteEmptyFoldersRemediation,
    DeleteEmptyFolders = DeleteEmptyFoldersRemediation, ScanAllVersions = ScanFileVersions, ScanAllContentTypes = DiscoveredFileRemediation,
    /// <summary>
    /// Keep_Multi equals AllowedSanitizedFileRemediation, value 3.
    /// </summary>
    Keep_Allowed = AllowedFileRemediation, Keep_Blocked = BlockedFileRemediation, Keep_Multi = AllowedSanitizedFileRemediation,
    // Remediation types only the workflow manager (061) knows.
    None = 100, User, ManualDownload, DataTransfer, ExtractOriginalFile, ExtractedFiles, KeepOriginalFile, DeleteOriginalFile,
    /// <summary>
    /// Counting from None at 100, CopyFile is 108 and PasswordDecryption ends the block at 121.
    /// </summary>
    CopyFile, MoveFile, AzureBlobStorage, S3, ScsiLocal, StoreAzureBlob, StoreS3, StoreMetadefender, StoreLocal,
    CopyToMetadefenderKiosk, StoreMetaDefenderNetwork, ApplyWatermark, FileSanitization, PasswordDecryption,
}
