/*
 * Holds the SMB storage and the file path a download needs, each set once through init.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public sealed class SmbFileDownloadInformation : FileDownloadInformation
{
    public SmbStorage SmbStorage { get; init; }
    public string FilePath { get; init; }
}
