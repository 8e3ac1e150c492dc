/*
 * Adds the SMB storage and a file path to the base delete credentials and source.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

sealed class SmbFileDeleteInformation : FileDeleteInformation
{
    public SmbStorage SmbStorage { get; init; }
    public string FilePath { get; init; }
}
