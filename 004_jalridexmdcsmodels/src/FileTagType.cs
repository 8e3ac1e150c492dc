/*
 * Kinds of tag written onto a scanned file: the result, the file id and the analysis timestamp.
 */
namespace jalridex.mdcs.models;

public enum FileTagType
{
    MetaDefenderResult,
    MetaDefenderFileId,
    MetaDefenderAnalysisTimestamp
}
