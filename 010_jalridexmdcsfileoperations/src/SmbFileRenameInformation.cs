/*
 * Adds the SMB storage to the base rename credentials, source and names.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

sealed class SmbFileRenameInformation : FileRenameInformation
{
    public SmbStorage SmbStorage { get; init; }
}
