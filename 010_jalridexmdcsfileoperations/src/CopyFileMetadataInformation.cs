/*
 * Memberless, non-abstract base for metadata copy requests; subtypes such as the Box one add the
 * fields.
 */
namespace jalridex.mdcs.@file.operations;

public class CopyFileMetadataInformation
{
}
