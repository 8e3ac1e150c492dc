/*
 * Kinds of tag written onto a file after it is scanned.
 */
namespace jalridex.mdss.core.infrastructure;

public enum FileTagType
{
    MetaDefenderResult,
    MetaDefenderFileId,
    MetaDefenderAnalysisTimestamp,
}
