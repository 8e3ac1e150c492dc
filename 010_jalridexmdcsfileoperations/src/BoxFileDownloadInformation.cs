/*
 * Holds a file id, user id, parent id and credentials for a Box download, each set once through
 * init.
 */
using jalridex.mdcs.models;

namespace jalridex.mdcs.@file.operations;

public sealed class BoxFileDownloadInformation : FileDownloadInformation
{
    public string FileId { get; init; }
    public string UserId { get; init; }
    public string ParentId { get; init; }
    public BoxCredentials BoxCredentials { get; init; }
}
