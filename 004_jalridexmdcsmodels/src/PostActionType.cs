namespace jalridex.mdcs.models;

/// <summary>
/// Actions run after scanning: tagging, deep CDR, and remediation chosen by the file's verdict.
/// </summary>
public enum PostActionType
{
    FileTagging,
    DeepCdr,
    BlockedFileRemediation,
    SanitizedFileRemediation,
    AllowedFileRemediation
}
