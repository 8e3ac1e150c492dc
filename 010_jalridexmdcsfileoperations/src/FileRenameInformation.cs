/*
 * Abstract base for rename requests that carries credentials, source and the old and new names,
 * all with internal init accessors.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public abstract class FileRenameInformation
{
    internal StorageCredentials StorageCredentials { get; init; }
    internal FileSource FileSource { get; init; }
    internal string OldFileName { get; init; }
    internal string NewFileName { get; init; }
}
