/*
 * Kinds of record that can be missing: file, storage, scan or core.
 */
namespace jalridex.mdcs.models;

public enum MissingPrerequisite
{
    File,
    Storage,
    Scan,
    MetaDefenderCore
}
