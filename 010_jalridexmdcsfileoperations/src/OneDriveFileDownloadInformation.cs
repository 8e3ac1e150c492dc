/*
 * Holds the OneDrive file source, credentials and owner id for a download, each set once through
 * init.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public sealed class OneDriveFileDownloadInformation : FileDownloadInformation
{
    public OneDriveFileSource FileSource { get; init; }
    public OneDriveCredentials OneDriveCredentials { get; init; }
    public string OwnerId { get; init; }
}
