/*
 * Defines two hyphen-terminated string constants, named as cache key prefixes for archive entries.
 */
namespace jalridex.mdcs.scanning;

public static class CacheKeys
{
    public const string ArchivePendingPrefix = "ArchivePending-";
    public const string ArchiveHandoffPrefix = "ArchiveHandoff-";
}
